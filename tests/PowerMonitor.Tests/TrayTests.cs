/*
 * Launches the built PowerMonitor.exe under mono as a separate process, with HOME, XDG_CONFIG_HOME
 * and POWERMONITOR_SENSORS pointing into a fresh folder, waits for it to exit and then inspects
 * the files it left there. NewHome prepares each folder with a sensor file reading CPU 35 and GPU
 * 40 and an empty history folder. The tests can also write settings and history into it before a
 * run. Run fails the test if the program outlives 60 s or leaves a log.txt, whose text becomes the
 * failure message.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace PowerMonitor.Tests
{
    /// <summary>Runs the built program as a user starts it, each time with a fresh home folder.</summary>
    public class TrayTests
    {
        static string NewHome()
        {
            string home = Path.Combine(TestEnv.Init(), "run-" + Guid.NewGuid().ToString("N"));
            // The history folder exists before the run, so a test can write its own history file
            // into it first.
            Directory.CreateDirectory(Path.Combine(home, "config", "PowerMonitor", "history"));
            File.WriteAllText(Path.Combine(home, "sensors.txt"), "CPU 35\nGPU 40\n");
            return home;
        }

        static string Config(string home, string name) { return Path.Combine(home, "config", "PowerMonitor", name); }

        static void Run(string home, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PowerMonitor.exe") + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            // HOME moves mono's registry, which the first test reads back under .mono/registry in
            // this folder.
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, "config");
            psi.EnvironmentVariables["POWERMONITOR_SENSORS"] = Path.Combine(home, "sensors.txt");
            using (var p = Process.Start(psi))
            {
                // A program still running after 60 s is killed so that the run cannot hang.
                if (!p.WaitForExit(60000)) { p.Kill(); Assert.Fail("the program did not exit"); }
            }
            string log = Path.Combine(home, "config", "PowerMonitor", "log.txt");
            // Any log.txt counts as failure, and its text becomes the assertion message.
            Assert.False(File.Exists(log), File.Exists(log) ? File.ReadAllText(log) : "");
        }

        [Fact]
        public void SnapshotRunWritesCardIconStatsSettingsRunValueAndHistory()
        {
            string home = NewHome();
            string outDir = Path.Combine(home, "out");
            Run(home, "--snapshot", Path.Combine(outDir, "card.png"), "--snapshot-stats", Path.Combine(outDir, "stats.png"));

            // Only card.png and stats.png are named on the command line; the other images must
            // appear beside them.
            foreach (string f in new[] { "card.png", "tray16.png", "tray16-8x.png", "stats.png", "stats-hover.png", "stats-sessions.png", "stats-months.png" })
                Assert.True(File.Exists(Path.Combine(outDir, f)), f);
            // 35 + 40 W plus the platform estimate is amber on the 90/190 W scale.
            using (var icon = new Bitmap(Path.Combine(outDir, "tray16.png")))
                Assert.Contains(Enumerable.Range(0, 256).Select(i => icon.GetPixel(i % 16, i / 16)), c => c.A == 255 && c.R == 255 && c.G == 178 && c.B == 46);
            Assert.Contains("IntervalMs=1000", File.ReadAllText(Config(home, "settings.ini")));
            string run = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "run", "values.xml");
            Assert.Contains("PowerMonitor.exe", File.ReadAllText(run));
            // The last minute row is parsed back. Its CPU and GPU averages match the sensor file,
            // and the total exceeds 35 + 40 because the platform is added.
            string minute = File.ReadAllLines(Config(home, "history/power-minutes.csv")).Last();
            var b = HistoryBucket.Parse(minute);
            Assert.Equal(35, b.AvgCpu, 1);
            Assert.Equal(40, b.AvgGpu, 1);
            Assert.True(b.Avg > 75);
        }

        [Theory]
        [InlineData(9000, "", ":80")]        // 90 % of the budget: the 80 % alert
        [InlineData(12000, ":80", ":100")]   // past the budget after the 80 % alert: the 100 % alert
        [InlineData(5000, "", "")]           // under 80 %: nothing
        [InlineData(9000, "2000-01:100", ":80")] // last month's alert does not hold this month's back
        public void BudgetAlertIsRecordedOncePerLevelAndMonth(int monthWh, string state, string expected)
        {
            string home = NewHome();
            string month = DateTime.Now.ToString("yyyy-MM", CultureInfo.InvariantCulture);
            // A state starting with ":" is completed with the current month, so the test data
            // follows the calendar.
            if (state.StartsWith(":")) state = month + state;
            // A budget of 10 at a price of 1 per kWh is 10 kWh, so 9000 Wh is 90 %, 12000 Wh is
            // 120 % and 5000 Wh is 50 %.
            File.WriteAllText(Config(home, "settings.ini"), "MonthlyBudgetYuan=10\nPricePerKwh=1\nBudgetAlertState=" + state + "\n");
            string first = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            // A single minute row at 00:00 on the 1st carries monthWh for the current month.
            File.WriteAllText(Config(home, "history/power-minutes.csv"), first + "," + monthWh + ",1," + monthWh + "," + monthWh + ",0,0,0,0,0," + monthWh + ",0,0,0,1\n");
            Run(home, "--snapshot", Path.Combine(home, "out", "card.png"));

            string saved = File.ReadAllLines(Config(home, "settings.ini")).Single(l => l.StartsWith("BudgetAlertState="));
            // An empty expected value means no alert state is written.
            Assert.Equal("BudgetAlertState=" + (expected == "" ? "" : month + expected), saved);
        }
    }
}
