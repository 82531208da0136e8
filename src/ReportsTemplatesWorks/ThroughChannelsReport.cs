/*
 * Groups data for up to ten channels in parallel arrays, where one index refers to the same
 * channel in every array. The constructor only allocates the arrays: list, Settings and Measure
 * slots start null, and counters and multipliers start at zero.
 */
using System.Collections.Generic;

namespace ReportsTemplatesWorks
{
    public class ThroughChannelsReport
    {
        public Settings.ParameterValues Parameter;
        public Settings.DetectorValues Detector;
        public List<Measure>[] Ampls;
        public List<Measure>[] GFCs;
        public Settings[] Setts;
        public Measure[] BaseX;
        public int[] Passed;
        public int[] PassedAmpls;
        public int[] PassedGFCs;
        public double[] Multiply;

        public ThroughChannelsReport()
        {
            Parameter = Settings.ParameterValues.Unknown;
            Detector = Settings.DetectorValues.Unknown;
            Ampls = new List<Measure>[10];
            GFCs = new List<Measure>[10];
            Setts = new Settings[10];
            BaseX = new Measure[10];
            Passed = new int[10];
            PassedAmpls = new int[10];
            PassedGFCs = new int[10];
            Multiply = new double[10];
        }
    }
}
