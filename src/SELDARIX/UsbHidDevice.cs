/*
 * Wraps one HidApi device chosen by vendor and product ID. The constructor initialises HidApi.
 * findTargetDevice opens the device, and isDeviceAttached reports whether that worked. Write and
 * read return true or false instead of throwing, and put the exception text in LastErrorString.
 * Close disposes the handle and clears it. LastErrorString keeps the latest failure and is not
 * cleared when a later call succeeds.
 */
using HidApi;
using System;
using System.Linq;

namespace SELDARIX
{
    public class UsbHidDevice : IUsbHidDevice
    {
        private ushort Vid;
        private ushort Pid;
        private Device HidDevice;

        public string LastErrorString { get; private set; } = null;

        public UsbHidDevice(int vid, int pid)
        {
            Hid.Init();

            Vid = (ushort)vid;
            Pid = (ushort)pid;
            HidDevice = null;
            LastErrorString = null;
        }

        public bool isDeviceAttached { get { return (HidDevice != null); } }

        public void findTargetDevice()
        {
            try
            {
                HidDevice = new Device(Vid, Pid);
            }
            catch (Exception ex)
            {
                // HidApi's "No HID devices" error is replaced by a Russian message naming the
                // recorder; any other error text is kept as it is, and HidDevice stays null.
                LastErrorString = (ex.Message.Contains("No HID devices") ? "Устройство ZALLARO-VV не обнаружено в системе (нет HID-устройства с нужным VID/PID)" : ex.Message);
            }
        }

        public bool writeRawReportToDevice(byte[] outputReportBuffer)
        {
            try
            {
                // If findTargetDevice failed, HidDevice is null, and the NullReferenceException is
                // caught here and returned as false.
                HidDevice.Write(outputReportBuffer);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorString = ex.Message;
                return false;
            }
        }

        public bool readSingleReportFromDevice(ref byte[] inputReportBuffer)
        {
            try
            {
                // Waits at most 2000 ms; a timeout that read nothing gives false.
                int readlen = HidDevice.ReadTimeout(inputReportBuffer, 2000);
                return readlen > 0;
            }
            catch (Exception ex)
            {
                LastErrorString = ex.Message;
                return false;
            }
        }

        public void Close()
        {
            if (HidDevice != null)
            {
                try
                {
                    HidDevice.Dispose();
                }
                catch (Exception ex)
                {
                    LastErrorString = ex.Message;
                }
                finally { HidDevice = null; }
            }
        }
    }
}
