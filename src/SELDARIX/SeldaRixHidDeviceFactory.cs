namespace SELDARIX;


/// <summary>
/// Фабрика для создания экземпляров ISeldaRixHidDevice.
/// </summary>
public sealed class SeldaRixHidDeviceFactory : ISeldaRixHidDeviceFactory
{
	/// <summary>
	/// Each call opens a new device object for the given VID and PID.
	/// </summary>
	public ISeldaRixHidDevice Create(int vid, int pid)
		=> new SeldaRix_UsbHidDevice(vid, pid);
}
