// Stand-in for the HidApi package (not served here): only the members the program calls.
// Real devices are reached through HidSharp; with ZALLARO_VV_SIMULATED_STAND=1 the stand-in stand of
// SimulatedStand.cs is listed and opened too.
using HidSharp;

namespace HidApi;

public static class Hid
{
    public static void Init() { }

    public static void Exit() { }

    /// <summary>Lists the HID devices; 0 for the vendor or product id matches any.</summary>
    public static IEnumerable<DeviceInfo> Enumerate(ushort vendorId = 0, ushort productId = 0)
    {
        if (SimulatedStand.IsSelected && (vendorId == 0 || vendorId == SimulatedStand.VendorId) && (productId == 0 || productId == SimulatedStand.ProductId))
            yield return new DeviceInfo();
        foreach (var device in DeviceList.Local.GetHidDevices())
            if ((vendorId == 0 || device.VendorID == vendorId) && (productId == 0 || device.ProductID == productId))
                yield return new DeviceInfo(device);
    }
}

public class DeviceInfo
{
    public string Path { get; }
    public ushort VendorId { get; }
    public ushort ProductId { get; }
    public string SerialNumber { get; } = "";
    public ushort ReleaseNumber { get; }
    public string ManufacturerString { get; } = "";
    public string ProductString { get; } = "";
    public ushort UsagePage { get; }
    public ushort Usage { get; }
    public int InterfaceNumber { get; } = -1;
    public string BusType { get; } = "Usb";

    /// <summary>The simulated stand.</summary>
    internal DeviceInfo()
    {
        Path = "simulated";
        VendorId = SimulatedStand.VendorId;
        ProductId = SimulatedStand.ProductId;
        ProductString = "ZALLARO-VV (simulated stand)";
    }

    internal DeviceInfo(HidDevice device)
    {
        Path = device.DevicePath;
        VendorId = (ushort)device.VendorID;
        ProductId = (ushort)device.ProductID;
        ReleaseNumber = (ushort)device.ReleaseNumberBcd;
        ManufacturerString = Try(device.GetManufacturer);
        ProductString = Try(device.GetProductName);
        SerialNumber = Try(device.GetSerialNumber);
        try
        {
            var usage = device.GetReportDescriptor().DeviceItems.FirstOrDefault()?.Usages.GetAllValues().FirstOrDefault() ?? 0;
            UsagePage = (ushort)(usage >> 16);
            Usage = (ushort)usage;
        }
        catch (Exception) { }
    }

    private static string Try(Func<string> get)
    {
        try { return get(); } catch (Exception) { return ""; }
    }
}

public class Device : IDisposable
{
    private readonly HidStream stream = null!;
    private readonly SimulatedStand? simulated;

    /// <summary>Opens the first device with the vendor and product id.</summary>
    public Device(ushort vendorId, ushort productId)
    {
        if (SimulatedStand.IsSelected && vendorId == SimulatedStand.VendorId && productId == SimulatedStand.ProductId)
        {
            simulated = new SimulatedStand();
            return;
        }
        var device = DeviceList.Local.GetHidDeviceOrNull(vendorId, productId)
            ?? throw new IOException("No HID devices with requested VendorID/ProductID found");
        stream = device.Open();
    }

    /// <summary>Writes one report; its first byte is the report id.</summary>
    public void Write(ReadOnlySpan<byte> data)
    {
        if (simulated != null) simulated.Write(data);
        else stream.Write(data.ToArray());
    }

    /// <summary>Reads one report into the buffer; returns 0 when nothing came within the time.</summary>
    public int ReadTimeout(Span<byte> buffer, int milliseconds)
    {
        if (simulated != null)
            return simulated.Read(buffer);
        stream.ReadTimeout = milliseconds;
        var report = new byte[Math.Max(buffer.Length, stream.Device.GetMaxInputReportLength())];
        try
        {
            int read = stream.Read(report, 0, report.Length);
            report.AsSpan(0, Math.Min(read, buffer.Length)).CopyTo(buffer);
            return Math.Min(read, buffer.Length);
        }
        catch (TimeoutException) { return 0; }
    }

    public void Dispose() => stream?.Dispose();
}
