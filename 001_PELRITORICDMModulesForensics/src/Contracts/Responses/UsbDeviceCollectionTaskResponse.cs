/*
 * Response wrapping UsbDevice records in UsbDeviceResults, which stays null until a producer
 * assigns it.
 */
using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class UsbDeviceCollectionTaskResponse
    {
        public IEnumerable<UsbDevice> UsbDeviceResults { get; set; }
    }
}
