using RalviNix.Models;
using System;
using System.Collections.Generic;

namespace RalviNix.ViewModels
{
    public class EEDU_S_01ViewModels
    {
        public List<Item> Datas { get; } = new List<Item>();

        public void Update(IEnumerable<EEDU_S_01> datas)
        {
            foreach (EEDU_S_01 data in datas)
            {
                Datas.Add(new Item { Rowno = data.Rowno, Org_Name = data.Org_Name, Address = data.Address, Applicant = data.Applicant, Applicant_Addr = data.Applicant_Addr, UuiForm_No = data.UuiForm_No, License_No = data.License_No, Longitude = data.Longitude, Latitude = data.Latitude, Cert_Date = data.Cert_Date, Valid_Date = data.Valid_Date });
            }
        }

        public class Item
        {
            public int Rowno { get; set; }
            public string Org_Name { get; set; }
            public string Address { get; set; }
            public string Applicant { get; set; }
            public string Applicant_Addr { get; set; }
            public string UuiForm_No { get; set; }
            public string License_No { get; set; }
            public double Longitude { get; set; }
            public double Latitude { get; set; }
            public DateTime Cert_Date { get; set; }
            public DateTime Valid_Date { get; set; }
        }
    }
}
