/*
 * Carries a site, file and time as plain strings.
 */
namespace RalviNix.Models
{
    public class PICModel
    {
        public string site { get; set; }
        public string file { get; set; }
        public string time { get; set; }
    }
    
}
