/*
 * Flattens weather observation entities into Item objects that hold only their scalar fields,
 * copied one for one, so the list carries no navigation to site info.
 */
using RalviNix.Models;
using System;
using System.Collections.Generic;

namespace RalviNix.ViewModels
{
    public class CWA_O_A0003_001_ViewModels
    {
        public List<Item> Datas { get; } = new List<Item>();

        /// <summary>
        /// Appends to Datas and never clears it, so a second call keeps the earlier rows; a null
        /// sequence throws when enumerated.
        /// </summary>
        public void Update(IEnumerable<CWA_O_A0003_001> datas)
        {
            foreach (CWA_O_A0003_001 data in datas)
            {
                Datas.Add(new Item { O_A0003_001_Id = data.O_A0003_001_Id, O_A003_001_SiteId = data.O_A003_001_SiteId, Weather = data.Weather, AirTemperature = data.AirTemperature, UVIndex = data.UVIndex, DateTime = data.DateTime });
            }
        }

        public class Item
        {
            public int O_A0003_001_Id { get; set; }
            public string O_A003_001_SiteId { get; set; }
            public string Weather { get; set; }
            public string AirTemperature { get; set; }
            public string UVIndex { get; set; }
            public Nullable<DateTime> DateTime { get; set; }
        }
    }
}
