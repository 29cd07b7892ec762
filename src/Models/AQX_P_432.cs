/*
 * Holds one row of readings for a site: the AQI, pollutant, status and each measured value, all as
 * strings, with the time the row was created.
 */
using System;

namespace RalviNix.Models
{
    public class AQX_P_432
    {
        public Guid AQX_P_432_Id { get; set; }
        public Guid AQX_P_432_SiteInfoId { get; set; }
        public string AQI { get; set; }
        public string Pollutant { get; set; }
        public string Status { get; set; }
        public string PM25 { get; set; }
        public string PM25_AVG { get; set; }
        public string PM10 { get; set; }
        public string PM10_AVG { get; set; }
        public string SO2 { get; set; }
        public string SO2_AVG { get; set; }
        public string O3 { get; set; }
        public string O3_8hr { get; set; }
        public string CO { get; set; }
        public string CO_8hr { get; set; }
        public string NO2 { get; set; }
        public System.DateTime DataCreationDate { get; set; }

        /// <summary>
        /// Navigation to the owning site; AQX_P_432_SiteInfoId holds the same link as a key value.
        /// </summary>
        public virtual AQX_P_432_SiteInfo AQX_P_432_SiteInfo { get; set; }
    }
}
