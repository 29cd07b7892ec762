/*
 * Holds one site with its names, county, coordinates and region code, along with every AQX_P_432
 * reading row linked to it.
 */
using System;
using System.Collections.Generic;

namespace RalviNix.Models
{
    public class AQX_P_432_SiteInfo
    {
        public AQX_P_432_SiteInfo()
        {
            // Starting with an empty set lets callers add readings to a new site without checking
            // for null.
            this.AQX_P_432 = new HashSet<AQX_P_432>();
        }

        public Guid AQX_P_432_SiteInfoId { get; set; }
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public string SiteEngName { get; set; }
        public string County { get; set; }
        public string CountyEng { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
        public int RegionCode { get; set; }

        public virtual ICollection<AQX_P_432> AQX_P_432 { get; set; }
    }
}
