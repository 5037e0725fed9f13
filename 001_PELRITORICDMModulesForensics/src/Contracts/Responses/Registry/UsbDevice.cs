/*
 * Plain record of USB device details in which every property is a string, FirstConnectionTime
 * included, so no date parsing or validation happens here. Each property is an auto-property with
 * a public getter and setter, and each starts null because there is no constructor.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.Registry
{
    public class UsbDevice
    {
        public string Vendor { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string USBSTOR_FullName
        {
            get;
            set;
        }

        public string Serial
        {
            get;
            set;
        }

        public string VID
        {
            get;
            set;
        }

        public string PID
        {
            get;
            set;
        }

        public string DriveName
        {
            get;
            set;
        }

        public string DeviceName
        {
            get;
            set;
        }

        public string FirstConnectionTime
        {
            get;
            set;
        }
    }
}
