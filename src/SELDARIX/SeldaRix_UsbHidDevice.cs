/*
 * Turns a HID vibration stand into typed read and write calls on top of the inherited raw report
 * I/O. Every request is a 5-byte buffer: byte 0 is the report id, and byte 1 is either a command
 * or selector code, or the first of four bytes holding an int in BitConverter order. A read sends
 * report 5 with a selector and then reads a 5-byte answer; bytes 1–4 of that answer are decoded as
 * an int or a float. Each transfer has a NoExcept form that returns success, and a wrapper that
 * throws on failure.
 */
namespace SELDARIX;

using System;
using System.ComponentModel;

[DesignerCategory("Code")]
public class SeldaRix_UsbHidDevice : UsbHidDevice, ISeldaRixHidDevice
{
	/// <summary>
	/// Включить обратную связь у вибростенда
	/// или снять ее
	/// </summary>
	public bool FeedbackEnabled { get; set; } = true;

	/// <summary>
	/// Keeps bits 23 and 24 mutually exclusive and leaves all other bits alone. With feedback on,
	/// bit 23 is set and bit 24 cleared; with it off, the reverse. For example, 0 with feedback on
	/// becomes 0x00800000.
	/// </summary>
	static int FeedbackSetter(bool isFeedback, int controlRegister)
	{
		if (!isFeedback)
		{
			controlRegister &= ~(1 << 23);  // сбрасываем 23-й бит
			controlRegister |= (1 << 24);  // устанавливаем 24-й бит
		}
		else
		{
			controlRegister &= ~(1 << 24);  // сбрасываем 24-й бит
			controlRegister |= (1 << 23);  // устанавливаем 23-й бит
		}
		return controlRegister;
	}

	public SeldaRix_UsbHidDevice(int vid, int pid) : base(vid, pid) { }

	/// <summary>
	/// The stand counts as on when bit 31 of the composite word is clear.
	/// </summary>
	public bool IsVibrReallyOn()
	{
		int compositeFixedValue = ReadCompositeFixedValue();
		return GetVibrStatus_FromCompositeFixedValue(compositeFixedValue);
	}

	/// <summary>
	/// Считать значение фиксированных, делённое на множитель
	/// </summary>
	public double ReadFixed(int mul_value)
	{
		int compositeFixedValue = ReadCompositeFixedValue();
		return GetFixed_FromCompositeFixedValue(compositeFixedValue, mul_value);
	}

	/// <summary>
	/// Selector 1 returns a packed word: bit 31 is the on/off flag and bits 0–30 are the magnitude.
	/// The two helpers at the end of the class split it.
	/// </summary>
	public int ReadCompositeFixedValue()
	{
		return SendReport_AndGetAnswer_AsInt(5, 1);
	}

	/// <summary>
	/// Считать частоту выходного сигнала в Гц (устройство отдаёт её в десятых долях Гц)
	/// </summary>
	public double ReadFreq()
	{
		// For example, an answer of 505 gives 50.5 Hz.
		return SendReport_AndGetAnswer_AsInt(5, 2) / 10d;
	}

	/// <summary>
	/// Тихий вариант метода, который не выкидывает Exception, а лишь возвращает признак удачи или не
	/// </summary>
	public bool IsDeviceConnectedInHidMode_NoExcept()
	{
		// Sends the same selector as ReadMeasure and discards the answer. Only the success of both
		// the write and the read is reported.
		return SendReport_AndGetAnswer_NoExcept(5, 3, out _);
	}

	public float ReadMeasure()
	{
		return SendReport_AndGetAnswer_AsFloat(5, 3);
	}

	public int ReadControlRegister()
	{
		return SendReport_AndGetAnswer_AsInt(5, 4);
	}

	public float ReadVersion()
	{
		return SendReport_AndGetAnswer_AsFloat(5, 5);
	}

	public int ReadStandNumber()
	{
		// The float answer is truncated toward zero.
		return (int)SendReport_AndGetAnswer_AsFloat(5, 6);
	}

	public DateTime ReadPoverkaDate()
	{
		int value = (int)SendReport_AndGetAnswer_AsFloat(5, 7);
		// Reads the number as decimal digit pairs. The lowest pair is the year after 2000, the
		// next pair the month and the pair above that the day. A pair out of range makes the
		// DateTime constructor throw ArgumentOutOfRangeException.
		return new DateTime(2000 + value % 100, value % 10000 / 100, value % 1000000 / 10000);
	}

	public void SetControlRegister(int controlRegister)
	{
		// The feedback bits from the caller are always replaced by those derived from
		// FeedbackEnabled.
		controlRegister = FeedbackSetter(FeedbackEnabled, controlRegister);
		SendReport_Int(1, controlRegister);
	}

	/// <summary>
	/// Установка амплитуды с учётом множителя
	/// </summary>
	public void SetAmpl(double ampl, int mul_value)
	{
		// The cast truncates toward zero; for example, 1.25 × 100 sends 125.
		SendReport_Int(2, (int)(ampl * mul_value));
	}

	/// <summary>
	/// Установка частоты в десятых долях Гц
	/// </summary>
	public void SetFreq(double freq)
	{
		// For example, 12.34 Hz becomes 123.4 and is sent as 123.
		SendReport_Int(3, (int)(freq * 10));
	}

	public void PressKey(bool trueUp_falseDown)
	{
		// Key code 12 means up and 13 means down. Unlike ToggleVibrStartStop, the code is sent as
		// a full int.
		SendReport_Int(4, trueUp_falseDown ? 12 : 13);
	}

	// Переключение тумблера ПУСК/СТОП вибростенда
	public void ToggleVibrStartStop()
	{
		SendReport(4, 15);
	}

	public void TurnOff_NoExcept()
	{
		// Any write failure is ignored.
		SendReport_NoExcept(4, 21);
	}

	int SendReport_AndGetAnswer_AsInt(byte report, byte firstValue)
	{
		byte[] bytes = SendReport_AndGetAnswer(report, firstValue);
		// Offset 1 skips the report id byte at the start of the answer.
		return BitConverter.ToInt32(bytes, 1);
	}

	float SendReport_AndGetAnswer_AsFloat(byte report, byte firstValue)
	{
		byte[] bytes = SendReport_AndGetAnswer(report, firstValue);
		return BitConverter.ToSingle(bytes, 1);
	}

	byte[] SendReport_AndGetAnswer(byte report, byte firstValue)
	{
		// A failed write and a failed read both raise the same generic Exception, so callers
		// cannot tell them apart.
		if (!SendReport_AndGetAnswer_NoExcept(report, firstValue, out byte[] answer))
			throw new Exception("Ошибка чтения значения с вибростенда");
		return answer;
	}

	void SendReport_Int(byte report, int value)
	{
		if (!SendReport_Int_NoExcept(report, value))
			throw new Exception("Ошибка записи значения в вибростенд");
	}

	void SendReport(byte report, byte firstValue)
	{
		if (!SendReport_NoExcept(report, firstValue))
			throw new Exception("Ошибка записи значения в вибростенд");
	}

	bool SendReport_AndGetAnswer_NoExcept(byte report, byte firstValue, out byte[] result)
	{
		// The buffer is pre-sized to the 5-byte answer layout that the decoders read at offset 1,
		// and it is passed by ref to the reader.
		result = new byte[5];
		// Because && short-circuits, no read is attempted when the write fails.
		return SendReport_NoExcept(report, firstValue) &&
			readSingleReportFromDevice(ref result);
	}

	bool SendReport_Int_NoExcept(byte report, int value)
	{
		byte[] buffer = new byte[5];
		byte[] data = BitConverter.GetBytes(value);
		buffer[0] = report;
		Array.Copy(data, 0, buffer, 1, 4);

		return writeRawReportToDevice(buffer);
	}

	bool SendReport_NoExcept(byte report, byte firstValue)
	{
		byte[] buffer = new byte[5];
		buffer[0] = report;
		buffer[1] = firstValue;

		return writeRawReportToDevice(buffer);
	}

	double GetFixed_FromCompositeFixedValue(int compositeFixedValue, int mul_value)
	{
		// The mask drops the status flag in bit 31. For example, 0x800004D2 with a multiplier of
		// 100 gives 1234 / 100 = 12.34.
		return (compositeFixedValue & 0b01111111_11111111_11111111_11111111) / (double)mul_value;
	}

	bool GetVibrStatus_FromCompositeFixedValue(int compositeFixedValue)
	{
		return ((compositeFixedValue >> 31) & 0b1) == 0;
	}
}
