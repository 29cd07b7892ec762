/*
 * Holds one observation row for a station: the weather, air temperature and UV index as strings,
 * with an optional time.
 */
using System;

namespace RalviNix.Models
{
    public class CWA_O_A0003_001
    {
        public int O_A0003_001_Id { get; set; }
        public string O_A003_001_SiteId { get; set; }
        public string Weather { get; set; }
        public string AirTemperature { get; set; }
        public string UVIndex { get; set; }
        /// <summary>
        /// This is null when the row has no time.
        /// </summary>
        public Nullable<System.DateTime> DateTime { get; set; }

        public virtual CWA_O_A0003_001_SiteInfo CWA_O_A0003_001_SiteInfo { get; set; }
    }
}
