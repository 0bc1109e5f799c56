/*
 * Display model for a country: flag image URL, name, dial code, code and a selection flag.
 */
namespace Presentation.Core.Models
{
   public class CountryModel
    {
        public string ImageUrl { get; set; }
        public string Name { get; set; }
        public string DialCode { get; set; }
        public string CountryCode { get; set; }
        public bool IsSelected { get; set; }
    }
}
