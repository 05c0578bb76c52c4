/*
 * Holds a place as three strings: province, city and area.
 */
namespace Evritra.Voice.Common
{
    public struct LocationInfo
    {
        public string Province { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
    }
}
