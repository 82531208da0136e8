/*
 * Holds the result of ReadNumberVersionDate: firmware version, serial number, PoverkaDate and
 * zero-amplitude support, starting at -1, DateTime.MinValue and false until read.
 */
using System;

namespace SELDARIX
{
    public class StandReadenParams
    {
        public bool IsAllParamsReaden;
        public int SerialNumber;
        public int FirmwareVersion;
        public DateTime PoverkaDate;
        public bool IsSupportsZeroAmpl;

        public StandReadenParams()
        {
            IsAllParamsReaden = false;
            SerialNumber = -1;
            FirmwareVersion = -1;
            PoverkaDate = DateTime.MinValue;

            IsSupportsZeroAmpl = false;
        }
    }
}
