/*
 * Holds one row of location picture data: a location id, a photo file path, a location name and an
 * update time.
 */
using System;

namespace RalviNix.Models
{
    public class AQX_P_01_Pic
    {
        public int AQX_P_01_Pic_Id { get; set; }
        public string AQX_P_01_Loc_Id { get; set; }
        public string PhotoFilePath { get; set; }
        public string LocationName { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
