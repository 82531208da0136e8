public interface IUsbHidDevice
{
    string LastErrorString { get; }

    bool isDeviceAttached { get; }

    void findTargetDevice();
    /// <summary>
    /// Returns false on failure and leaves the reason in LastErrorString instead of throwing.
    /// </summary>
    bool writeRawReportToDevice(byte[] outputReportBuffer);
    bool readSingleReportFromDevice(ref byte[] inputReportBuffer);
    void Close();
}
