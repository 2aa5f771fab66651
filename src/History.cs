/*
 * Holds daily and monthly energy totals as plain data; monthly kWh and average watts are derived
 * on read.
 */
using System;

namespace PowerMonitor
{
    internal sealed class DayKwh
    {
        public DateTime Day;
        public double Wh;
    }

    internal sealed class MonthStat
    {
        public DateTime Month;
        public double Wh;
        public double PeakW;
        public double Cost;
        public double Minutes;
        public int Sessions;
        public double Kwh { get { return Wh / 1000.0; } }
        /// <summary>
        /// Zero minutes yields 0 rather than dividing.
        /// </summary>
        public double AvgW { get { return Minutes > 0d ? Wh * 60.0 / Minutes : 0d; } }
    }
}
