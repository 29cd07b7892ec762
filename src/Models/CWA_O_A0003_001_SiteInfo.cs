/*
 * Holds one station, keyed by a string site id, with its names, county and town in two forms, and
 * optional TWD67 coordinates.
 */
using System;
using System.Collections.Generic;

namespace RalviNix.Models
{
    public class CWA_O_A0003_001_SiteInfo
    {
        public CWA_O_A0003_001_SiteInfo()
        {
            // Starting with an empty set lets observations be added to a new station without
            // checking for null.
            this.CWA_O_A0003_001 = new HashSet<CWA_O_A0003_001>();
        }

        public string O_A003_001_SiteId { get; set; }
        public string StationName { get; set; }
        public string StationEngName { get; set; }
        public string CountyName { get; set; }
        public string CountyEngName { get; set; }
        public string TownName { get; set; }
        public string TownEngName { get; set; }
        /// <summary>
        /// Both coordinates are nullable, so a station may have no position.
        /// </summary>
        public Nullable<double> TWD67_StationLongitude { get; set; }
        public Nullable<double> TWD67_StationLatitude { get; set; }

        public virtual ICollection<CWA_O_A0003_001> CWA_O_A0003_001 { get; set; }
    }
}
