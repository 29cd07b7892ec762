/*
 * Holds one sampled item for a site: its names, abbreviation, value, unit and note, with the
 * sample date.
 */
using System;

namespace RalviNix.Models
{
    public class WQX_P_02
    {
        public int WQX_P_02_Id { get; set; }
        public int WQX_P_02_SiteId { get; set; }
        public string ItemName { get; set; }
        public string ItemEngName { get; set; }
        public string ItemEngAbbreviation { get; set; }
        /// <summary>
        /// The value is kept as a string, so any numeric use needs parsing.
        /// </summary>
        public string ItemValue { get; set; }
        public string ItemUnit { get; set; }
        public string Note { get; set; }
        public System.DateTime SampleDate { get; set; }

        public virtual WQX_P_02_SiteInfo WQX_P_02_SiteInfo { get; set; }
    }
}
