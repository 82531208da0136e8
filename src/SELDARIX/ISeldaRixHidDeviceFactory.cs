/*
 * Creates an ISeldaRixHidDevice for the given vid and pid.
 */
namespace SELDARIX
{
    public interface ISeldaRixHidDeviceFactory
    {
        ISeldaRixHidDevice Create(int vid, int pid);
    }
}
