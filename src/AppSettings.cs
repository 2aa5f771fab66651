/*
 * Holds the user's settings and keeps them in settings.ini (Paths.ConfigFile) as plain key=value
 * lines written and read in invariant culture. Load leaves a field at its default when its key is
 * missing or its value does not parse, and notes whether the file existed at all (FirstRun).
 * The budget and the price have no menu: they are set by editing the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PowerMonitor
{
    internal sealed class AppSettings
    {
        /// <summary>True when Load found no settings file; it is not written to the file.</summary>
        public bool FirstRun;
        /// <summary>Days of minute history kept by the HistoryStore.</summary>
        public int RetentionDays = 60;
        /// <summary>Number shown in the tray: 0 total, 1 CPU, 2 GPU.</summary>
        public int TrayMetric;
        /// <summary>Sampling interval in milliseconds, one of TrayContext's menu choices.</summary>
        public int IntervalMs = 1000;
        /// <summary>Monthly electricity budget in yuan; 0 turns the budget alert off.</summary>
        public double MonthlyBudgetYuan;
        /// <summary>Electricity price in yuan per kWh.</summary>
        public double PricePerKwh = 0.6;
        /// <summary>Last budget alert shown, as yyyy-MM:80 or yyyy-MM:100; empty before any.</summary>
        public string BudgetAlertState = "";

        /// <summary>
        /// Reads settings.ini. Lines without '=' and unknown keys are skipped, so a hand-edited
        /// file with comments still loads.
        /// </summary>
        public void Load()
        {
            string file = Paths.ConfigFile;
            FirstRun = !File.Exists(file);
            if (FirstRun) return;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string value = line.Substring(eq + 1).Trim();
                switch (line.Substring(0, eq).Trim())
                {
                    case "RetentionDays": RetentionDays = ReadInt(value, RetentionDays); break;
                    case "TrayMetric": TrayMetric = ReadInt(value, TrayMetric); break;
                    case "IntervalMs": IntervalMs = ReadInt(value, IntervalMs); break;
                    case "MonthlyBudgetYuan": MonthlyBudgetYuan = ReadDouble(value, MonthlyBudgetYuan); break;
                    case "PricePerKwh": PricePerKwh = ReadDouble(value, PricePerKwh); break;
                    case "BudgetAlertState": BudgetAlertState = value; break;
                }
            }
        }

        /// <summary>Writes every setting, replacing the whole file.</summary>
        public void Save()
        {
            var sb = new StringBuilder();
            sb.AppendLine("RetentionDays=" + RetentionDays.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("TrayMetric=" + TrayMetric.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("IntervalMs=" + IntervalMs.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("MonthlyBudgetYuan=" + MonthlyBudgetYuan.ToString("R", CultureInfo.InvariantCulture));
            sb.AppendLine("PricePerKwh=" + PricePerKwh.ToString("R", CultureInfo.InvariantCulture));
            sb.AppendLine("BudgetAlertState=" + (BudgetAlertState ?? ""));
            File.WriteAllText(Paths.ConfigFile, sb.ToString(), new UTF8Encoding(false));
        }

        private static int ReadInt(string s, int fallback)
        {
            int v;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }

        private static double ReadDouble(string s, double fallback)
        {
            double v;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }
    }
}
