/*
 * Holds one site with its names, UgwDistName, county and township, its TWD97 position in two
 * coordinate forms, and its sample rows.
 */
using System.Collections.Generic;

namespace RalviNix.Models
{
    public class WQX_P_02_SiteInfo
    {
        public WQX_P_02_SiteInfo()
        {
            // Starting with an empty set lets samples be added to a new site without checking for
            // null.
            this.WQX_P_02 = new HashSet<WQX_P_02>();
        }

        public int WQX_P_02_SiteId { get; set; }
        public string SiteName { get; set; }
        public string SiteEngName { get; set; }
        public string UgwDistName { get; set; }
        public string County { get; set; }
        public string Township { get; set; }
        public double TWD97Lon { get; set; }
        public double TWD97Lat { get; set; }
        public double TWD97TM2X { get; set; }
        public double TWD97TM2Y { get; set; }

        public virtual ICollection<WQX_P_02> WQX_P_02 { get; set; }
    }
}
