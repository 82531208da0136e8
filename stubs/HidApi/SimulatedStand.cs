// Stand-in vibration stand (no stand is attached to these machines): a HID device selected by the
// environment variable ZALLARO_VV_SIMULATED_STAND=1, listed by Hid.Enumerate and opened by
// Device(0x0483, 0x5719). It keeps what the program writes in 5-byte reports (1 control register,
// 2 amplitude times the multiplier, 3 frequency in tenths of Hz, 4/15 toggles vibration, 4/21 turns it
// off) and answers each report 5 request with the value its selector asks for: 1 composite (bit 31
// clear while vibrating, bits 0-30 the amplitude written), 2 frequency, 3 measured value, 4 control
// register, 5 firmware version, 6 stand number, 7 verification date (DDMMYY).
// The measured value is that of a sensor of sensitivity 1 with its mounted resonance at 10 kHz, driven
// at the amplitude and frequency written; 4 mA is added on the 4-20 mA interface.
namespace HidApi;

internal sealed class SimulatedStand
{
    public const ushort VendorId = 0x0483, ProductId = 0x5719;
    private const float FirmwareVersion = 2.016f;
    private const int StandNumber = 1;
    private const int VerificationDate = 150325;
    private const double ResonanceHz = 10000;

    public static bool IsSelected => Environment.GetEnvironmentVariable("ZALLARO_VV_SIMULATED_STAND") == "1";

    // One stand per process: what was written stays when the program closes and reopens the device.
    private static readonly object Gate = new();
    private static int controlRegister, amplitude, frequency;
    private static bool vibrating;

    private byte[]? answer;

    public void Write(ReadOnlySpan<byte> report)
    {
        int value = BitConverter.ToInt32(report.Slice(1, 4));
        lock (Gate)
        {
            switch (report[0])
            {
                case 1: controlRegister = value; break;
                case 2: amplitude = value; break;
                case 3: frequency = value; break;
                case 4:
                    if (report[1] == 15) vibrating = !vibrating;
                    else if (report[1] == 21) vibrating = false;
                    break;
                case 5: answer = Answer(report[1]); break;
            }
        }
    }

    /// <summary>Hands over the answer to the last request, once; 0 when nothing was asked.</summary>
    public int Read(Span<byte> buffer)
    {
        if (answer == null)
            return 0;
        int length = Math.Min(answer.Length, buffer.Length);
        answer.AsSpan(0, length).CopyTo(buffer);
        answer = null;
        return length;
    }

    private static byte[]? Answer(byte selector)
    {
        byte[]? value = selector switch
        {
            1 => BitConverter.GetBytes((amplitude & int.MaxValue) | (vibrating ? 0 : int.MinValue)),
            2 => BitConverter.GetBytes(frequency),
            3 => BitConverter.GetBytes(Measure()),
            4 => BitConverter.GetBytes(controlRegister),
            5 => BitConverter.GetBytes(FirmwareVersion),
            6 => BitConverter.GetBytes((float)StandNumber),
            7 => BitConverter.GetBytes((float)VerificationDate),
            _ => null
        };
        return value == null ? null : [5, .. value];
    }

    private static float Measure()
    {
        // Displacement (control register bit 5) is set in whole units, the other parameters in
        // hundredths.
        double set = amplitude / ((controlRegister & 32) != 0 ? 1d : 100d);
        double ratio = frequency / 10d / ResonanceHz;
        double response = 1 / Math.Abs(1 - ratio * ratio);
        double offset = (controlRegister & 64) != 0 ? 4 : 0;
        return (float)(offset + (vibrating ? set * response : 0));
    }
}
