/*
 * Base contract for a USB HID device: find it, check attachment, exchange raw reports as byte
 * arrays, read the last error and close it.
 */
namespace SELDARIX
{
    public interface IUsbHidDevice
    {
        string LastErrorString { get; }
        bool isDeviceAttached { get; }
        void findTargetDevice();
        
        public bool writeRawReportToDevice(byte[] outputReportBuffer);
        public bool readSingleReportFromDevice(ref byte[] inputReportBuffer);
        void Close();
    }
}
