/*
 * Tests for settings.ini (round trip, first run, values that do not parse), the Run key, tray
 * promotion through NotifyIconSettings, and the pixels of the tray number icon.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PowerMonitor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsRoundTripInInvariantCultureAndMarkFirstRun()
        {
            TestEnv.Init();
            // With no settings file, Load must report a first run.
            File.Delete(Paths.ConfigFile);
            var cfg = new AppSettings();
            cfg.Load();
            Assert.True(cfg.FirstRun);
            cfg.RetentionDays = 30; cfg.TrayMetric = 2; cfg.IntervalMs = 5000;
            // Fractional values make the decimal separator matter when the file is written.
            cfg.MonthlyBudgetYuan = 120.5; cfg.PricePerKwh = 0.85; cfg.BudgetAlertState = "2026-12:80";
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // de-DE formats 0.85 as "0,85", so saving and loading under this culture checks that
            // both use invariant formatting. The check after the finally block confirms that a
            // point was written.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                cfg.Save();
                var back = new AppSettings();
                back.Load();
                // Once Save has written the file, a fresh load is no longer a first run.
                Assert.False(back.FirstRun);
                Assert.Equal(30, back.RetentionDays);
                Assert.Equal(2, back.TrayMetric);
                Assert.Equal(5000, back.IntervalMs);
                Assert.Equal(120.5, back.MonthlyBudgetYuan);
                Assert.Equal(0.85, back.PricePerKwh);
                Assert.Equal("2026-12:80", back.BudgetAlertState);
            }
            finally { Thread.CurrentThread.CurrentCulture = old; }
            Assert.Contains("PricePerKwh=0.85", File.ReadAllText(Paths.ConfigFile));
        }

        [Theory]
        [InlineData("IntervalMs=fast")]
        [InlineData("PricePerKwh=0,8")]
        public void UnparsableValueKeepsItsDefault(string line)
        {
            TestEnv.Init();
            // The bad line comes first and RetentionDays=7 after it, so a value that does not
            // parse must not stop later lines from loading.
            File.WriteAllText(Paths.ConfigFile, line + "\nRetentionDays=7\n");
            var cfg = new AppSettings();
            cfg.Load();
            // A fresh AppSettings supplies the defaults. "0,8" uses a comma, which invariant
            // parsing rejects, so the price keeps its default just as "fast" leaves the interval
            // at its default.
            var defaults = new AppSettings();
            Assert.Equal(7, cfg.RetentionDays);
            Assert.Equal(defaults.IntervalMs, cfg.IntervalMs);
            Assert.Equal(defaults.PricePerKwh, cfg.PricePerKwh);
        }

        // The registry is the one under the tests' own home (test.runsettings); these two tests
        // leave the Run value as they found it and use their own NotifyIconSettings entries.
        [Fact]
        public void StartupWritesAndRemovesTheQuotedRunValue()
        {
            TestEnv.Init();
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            object before;
            // The existing Run value is saved here and put back in the finally block, so the test
            // leaves the registry as it found it.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(run)) before = k.GetValue("PowerMonitor");
            try
            {
                Startup.Set(true);
                Assert.True(Startup.IsEnabled());
                // The Run value must be this executable's path wrapped in double quotes.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(run))
                    Assert.Equal("\"" + Application.ExecutablePath + "\"", k.GetValue("PowerMonitor"));
                // A value left by a copy elsewhere is not this program's start-up entry.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(run))
                    k.SetValue("PowerMonitor", "\"C:\\Old\\PowerMonitor.exe\"");
                // IsEnabled compares the value with this program's quoted path, so a value that
                // only has the same name counts as disabled.
                Assert.False(Startup.IsEnabled());
                Startup.Set(true);
                // Set(true) replaces the foreign value, then Set(false) must delete the value
                // entirely rather than leave it empty.
                Startup.Set(false);
                Assert.False(Startup.IsEnabled());
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(run))
                    Assert.Null(k.GetValue("PowerMonitor"));
            }
            finally
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(run))
                {
                    // The false argument lets DeleteValue pass quietly when there is no value to
                    // remove.
                    if (before != null) k.SetValue("PowerMonitor", before);
                    else k.DeleteValue("PowerMonitor", false);
                }
            }
        }

        [Fact]
        public void TrayPromoteMarksOnlyTheEntryOfThisExe()
        {
            TestEnv.Init();
            // A random id makes the executable path and both key names unique to this run.
            string id = Guid.NewGuid().ToString("N");
            string exe = @"C:\Tools\" + id + @"\PowerMonitor.exe";
            string other = @"Control Panel\NotifyIconSettings\" + id + "a";
            string mine = @"Control Panel\NotifyIconSettings\" + id + "b";
            try
            {
                // With no entry naming the path, Apply reports false.
                Assert.False(TrayPromote.Apply(exe));
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(other))
                    k.SetValue("ExecutablePath", @"C:\Other\other.exe");
                // An entry for another executable is not matched and must stay unmarked.
                Assert.False(TrayPromote.Apply(exe));
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(mine))
                    k.SetValue("ExecutablePath", exe);
                // The lower-cased path still matches the entry, so the path comparison ignores
                // case.
                Assert.True(TrayPromote.Apply(exe.ToLowerInvariant()));
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(mine))
                    Assert.Equal(1, k.GetValue("IsPromoted"));
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(other))
                    Assert.Null(k.GetValue("IsPromoted"));
            }
            finally
            {
                // The false argument makes the cleanup pass quietly for keys the test never
                // created.
                Registry.CurrentUser.DeleteSubKeyTree(other, false);
                Registry.CurrentUser.DeleteSubKeyTree(mine, false);
            }
        }

        [Fact]
        public void IconDrawsTheGlyphInItsColourOnTransparency()
        {
            // "7" at 16 px: 3x3 blocks, 9 px wide from x 3, 15 px tall; top row full, then the
            // right column only.
            Color red = Color.FromArgb(255, 255, 96, 92);
            using (Icon ic = IconFactory.Create("7", red, 16))
            using (Bitmap b = ic.ToBitmap())
            {
                Assert.Equal(16, b.Width);
                int ink = 0;
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                    {
                        Color p = b.GetPixel(x, y);
                        // Fully transparent pixels are skipped. Every other pixel must be exactly
                        // the given colour, so no blended edge pixels are allowed.
                        if (p.A == 0) continue;
                        Assert.Equal(red.ToArgb(), p.ToArgb());
                        ink++;
                    }
                // The top row has 3 blocks and the right column 4 more below it, making 7 blocks
                // of 3×3 = 63 inked pixels.
                Assert.Equal(7 * 9, ink);
                // (3,0) is the top-left of the glyph and (3,14) its bottom-left, which the 7
                // leaves empty. (11,14) is the foot of the right column (x 9 to 11), and (0,0)
                // lies outside the glyph.
                Assert.Equal(red.ToArgb(), b.GetPixel(3, 0).ToArgb());
                Assert.Equal(0, b.GetPixel(3, 14).A);
                Assert.Equal(red.ToArgb(), b.GetPixel(11, 14).ToArgb());
                Assert.Equal(0, b.GetPixel(0, 0).A);
            }
        }
    }
}
