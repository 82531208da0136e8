/*
 * Extends the USB HID device contract with device-specific operations. It reads frequency,
 * measure, control register, version, stand number and a date. It sets the control register,
 * amplitude and frequency, presses a key, toggles start and stop, and turns the device off.
 */
using System;

namespace SELDARIX
{
    public interface ISeldaRixHidDevice : IUsbHidDevice
    {
        bool FeedbackEnabled { get; set; }
        bool IsVibrReallyOn();
        double ReadFixed(int mul_value);
        int ReadCompositeFixedValue();
        double ReadFreq();
        bool IsDeviceConnectedInHidMode_NoExcept();
        float ReadMeasure();
        int ReadControlRegister();
        float ReadVersion();
        int ReadStandNumber();
        DateTime ReadPoverkaDate();
        void SetControlRegister(int controlRegister);
        void SetAmpl(double ampl, int mul_value);
        void SetFreq(double freq);
        void PressKey(bool trueUp_falseDown);
        void ToggleVibrStartStop();
        void TurnOff_NoExcept();
    }
}
