/*
 * Describes one file in UDS storage; ListFolder fills all fields except createdOn.
 */
namespace Evritra.Voice.Common
{
    public class UDSFileInfo
    {
        public string resourceId { get; set; }
        public string name { get; set; }
        public string hash { get; set; }
        public string createdOn { get; set; }
    }
}
