/*
 * Holds one site with its names, county, township, basin and river, its TWD97 position as
 * longitude and latitude and as TM2 X and Y, and its sample rows.
 */
using System.Collections.Generic;

namespace RalviNix.Models
{
    public class WQX_P_01_SiteInfo
    {
        public WQX_P_01_SiteInfo()
        {
            // Starting with an empty set lets samples be added to a new site without checking for
            // null.
            this.WQX_P_01 = new HashSet<WQX_P_01>();
        }

        public int WQX_P_01_SiteId { get; set; }
        public string SiteName { get; set; }
        public string SiteEngName { get; set; }
        public string County { get; set; }
        public string Township { get; set; }
        public string Basin { get; set; }
        public string River { get; set; }
        public double TWD97Lon { get; set; }
        public double TWD97Lat { get; set; }
        public double TWD97TM2X { get; set; }
        public double TWD97TM2Y { get; set; }

        public virtual ICollection<WQX_P_01> WQX_P_01 { get; set; }
    }
}
