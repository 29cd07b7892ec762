/*
 * Holds one record: an organisation, its address, the applicant, form and licence numbers, a
 * position as doubles, and the certificate and validity dates.
 */
using System;

namespace RalviNix.Models
{
    public class EEDU_S_01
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
        public System.DateTime Cert_Date { get; set; }
        public System.DateTime Valid_Date { get; set; }
    }
}
