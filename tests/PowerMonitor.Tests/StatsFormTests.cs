/*
 * Tests of the statistics window and the HistoryStore queries it rests on: the snapshot of
 * each view, month and day aggregation, the hover pick, the CSV export, and the month and day
 * boundaries of the store's sums. Each test writes its own history files and loads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace PowerMonitor.Tests
{
    public class StatsFormTests
    {
        /// <summary>A bucket with one sample of dtSec seconds (120 W over 30 s is 1 Wh).</summary>
        private static HistoryBucket Bucket(DateTime ts, double total, double cpu = 40, double gpu = 30, double dtSec = 30)
        {
            // The time is cut to the whole minute and its seconds dropped, matching how the store
            // keys its buckets.
            var b = new HistoryBucket { Ts = new DateTime(ts.Year, ts.Month, ts.Day, ts.Hour, ts.Minute, 0) };
            // The fourth argument is the platform figure, which the export test reads back as 20.0
            // in the last column.
            b.Add(total, cpu, gpu, 20, dtSec);
            return b;
        }

        private static HistorySession Session(DateTime boot, double hours, double wh)
        {
            // Energy is split 40/30/30 between CPU, GPU and platform, and the peak falls one hour
            // after boot.
            return new HistorySession
            {
                Id = boot.ToString("yyyyMMddHHmm"), Boot = boot, First = boot, Last = boot.AddHours(hours),
                Wh = wh, CpuWh = wh * 0.4, GpuWh = wh * 0.3, PlatWh = wh * 0.3, PeakW = 210, PeakAt = boot.AddHours(1), Samples = 100
            };
        }

        /// <summary>Writes fresh history files under Paths.ConfigDir and loads a store from them.</summary>
        private static HistoryStore Store(IEnumerable<HistoryBucket> buckets, IEnumerable<HistorySession> sessions)
        {
            TestEnv.Init();
            string dir = Path.Combine(Paths.ConfigDir, "history");
            // The history folder is deleted first, so files left by earlier tests never reach this
            // store.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            // The rows are written with ToLine, so Load also checks that they parse back.
            File.WriteAllLines(Path.Combine(dir, "power-minutes.csv"), buckets.Select(b => b.ToLine()));
            File.WriteAllLines(Path.Combine(dir, "sessions.csv"), sessions.Select(s => s.ToLine()));
            var store = new HistoryStore();
            store.Load();
            return store;
        }

        [Fact]
        public void SnapshotStats_WritesEveryView()
        {
            DateTime now = DateTime.Now;
            var buckets = new List<HistoryBucket>();
            // 600 one-minute buckets cover the last 10 hours, with totals cycling from 100 to 189
            // W.
            for (int m = 600; m > 0; m--) buckets.Add(Bucket(now.AddMinutes(-m), 100 + m % 90));
            var store = Store(buckets, new[] { Session(now.AddDays(-2), 5, 600), Session(now.AddHours(-11), 10, 900) });
            string outDir = Path.Combine(TestEnv.Home, "snap");
            var files = new[] { "stats.png", "stats-hover.png", "stats-sessions.png", "stats-months.png" }
                .Select(f => Path.Combine(outDir, f)).ToArray();

            using (var win = new StatsForm(store, new AppSettings()))
            {
                win.SaveSnapshot(files[0]);
                var plot = win.PlotArea;
                // Nine tenths across the plot is inside the recent buckets, so the hover must find
                // one.
                win.DebugHover(plot.Left + plot.Width * 9 / 10, plot.Top + plot.Height / 2);
                Assert.NotNull(win.HoverBucket);
                win.SaveSnapshot(files[1]);
                win.View = 1;
                win.SaveSnapshot(files[2]);
                win.View = 2;
                win.SaveSnapshot(files[3]);
            }

            foreach (var f in files)
                using (var bmp = new System.Drawing.Bitmap(f)) Assert.True(bmp.Width >= 700 && bmp.Height >= 500, f);
            // The hover readout and each view change the picture.
            var bytes = files.Select(File.ReadAllBytes).ToArray();
            // Each snapshot must differ byte for byte from the one before it, proving that the
            // hover and each view change the image.
            for (int i = 1; i < bytes.Length; i++) Assert.False(bytes[i].SequenceEqual(bytes[i - 1]), files[i]);
        }

        [Fact]
        public void MonthTotals_SumEnergyMinutesPeakSessionsAndCost()
        {
            // January 31 at 23:59, so adding one minute lands on February 1 at 00:00.
            var jan = new DateTime(2025, 1, 31, 23, 59, 0);
            var buckets = new List<HistoryBucket>
            {
                Bucket(jan.AddDays(-3), 120),              // 1 Wh, 0.5 min
                Bucket(jan, 240),                          // 2 Wh, 0.5 min, peak of January
                Bucket(jan.AddMinutes(1), 720),            // February 1 00:00: 6 Wh
            };
            var sessions = new List<HistorySession>
            {
                Session(jan.AddDays(-3), 2, 1), Session(jan.AddHours(-1), 2, 2), // boot in January
                Session(new DateTime(2025, 3, 2, 9, 0, 0), 1, 0),               // March: no buckets
            };

            // 0.5 is the price per kWh.
            var months = StatsForm.MonthTotals(buckets, sessions, 0.5);

            // Months come newest first. March is listed because a session boots in it, though it
            // has no buckets, and February is listed for its bucket, though no session boots in
            // it.
            Assert.Equal(new[] { new DateTime(2025, 3, 1), new DateTime(2025, 2, 1), new DateTime(2025, 1, 1) },
                         months.Select(m => m.Month));
            var m1 = months[2];
            // January holds 1 + 2 = 3 Wh, which is 0.003 kWh, and at 0.5 per kWh costs 0.0015.
            Assert.Equal(0.003, m1.Kwh, 6);
            Assert.Equal(0.0015, m1.Cost, 6);
            Assert.Equal(240, m1.PeakW);
            // Two 30 s samples make 1 minute; 3 Wh over 1/60 h gives an average of 180 W.
            Assert.Equal(1.0, m1.Minutes, 6);
            Assert.Equal(180, m1.AvgW, 6);   // 3 Wh over one minute
            Assert.Equal(2, m1.Sessions);
            var m2 = months[1];
            Assert.Equal(0.006, m2.Kwh, 6);
            Assert.Equal(720, m2.PeakW);
            Assert.Equal(0, m2.Sessions);
            Assert.Equal(0, months[0].Wh);
            Assert.Equal(1, months[0].Sessions);
        }

        [Fact]
        public void DayTotals_KeepEmptyDaysAndSkipDaysOutside()
        {
            var day = new DateTime(2025, 5, 10);
            var buckets = new List<HistoryBucket>
            {
                Bucket(day.AddDays(-5), 120), // before the window
                Bucket(day.AddDays(-1).AddHours(23).AddMinutes(59), 120),
                Bucket(day.AddDays(-1).AddHours(8), 240),
                Bucket(day, 360),
                Bucket(day.AddDays(1), 120),  // after the window
            };

            // A window of 3 days ending May 10 at 15:00 covers May 8, 9 and 10.
            var days = StatsForm.DayTotals(buckets, day.AddHours(15), 3);

            Assert.Equal(new[] { day.AddDays(-2), day.AddDays(-1), day }, days.Select(d => d.Day));
            // May 8 has no buckets but is kept at 0. May 9 sums its 23:59 and 08:00 buckets, 1 + 2
            // = 3 Wh, and May 10 has 360 W × 30 s = 3 Wh; May 5 and May 11 fall outside.
            Assert.Equal(new[] { 0.0, 3.0, 3.0 }, days.Select(d => Math.Round(d.Wh, 6)));
        }

        [Fact]
        public void Hover_PicksTheBucketUnderX()
        {
            DateTime now = DateTime.Now;
            var buckets = new List<HistoryBucket>();
            // Two clusters of three buckets, 18 h and 6 h ago, leave a wide gap around 12 h ago.
            for (int m = 0; m < 3; m++) buckets.Add(Bucket(now.AddHours(-18).AddMinutes(m), 100 + m));
            for (int m = 0; m < 3; m++) buckets.Add(Bucket(now.AddHours(-6).AddMinutes(m), 300 + m));
            var store = Store(buckets, new HistorySession[0]);

            using (var win = new StatsForm(store, new AppSettings()))
            {
                var plot = win.PlotArea;
                int y = plot.Top + plot.Height / 2;
                DateTime from = DateTime.Now.AddHours(-24);
                // The bucket's centre (Ts + 30 s) is placed on a 24-hour axis that ends now and
                // spans the plot's width.
                Func<HistoryBucket, int> xOf = b =>
                    plot.Left + (int)Math.Round((b.Ts.AddSeconds(30) - from).TotalMinutes / (24 * 60) * plot.Width);

                win.DebugHover(xOf(buckets[1]), y);
                // The range tolerates landing on a neighbouring bucket of the same cluster after
                // rounding.
                Assert.InRange(win.HoverBucket.Avg, 100, 102);
                win.DebugHover(xOf(buckets[4]), y);
                Assert.InRange(win.HoverBucket.Avg, 300, 302);
                win.DebugHover(plot.Left + plot.Width / 2, y);   // twelve hours ago: a gap
                Assert.Null(win.HoverBucket);
                // The x is right but the point is 5 px below the plot, so nothing is picked.
                win.DebugHover(xOf(buckets[4]), plot.Bottom + 5); // below the plot
                Assert.Null(win.HoverBucket);
                win.DebugHover(xOf(buckets[4]), y);
                win.View = 1;                                      // not on the overview
                // A bucket is picked first, and switching to view 1 must clear it.
                Assert.Null(win.HoverBucket);
            }
        }

        [Fact]
        public void Export_WritesBomHeaderAndEmptyCellForMissingReadings()
        {
            var t = DateTime.Today.AddHours(-2);
            // -1 marks a missing CPU or GPU reading, which the export writes as an empty cell.
            var store = Store(new[] { Bucket(t, 120, cpu: 40, gpu: -1), Bucket(t.AddMinutes(1), 150, cpu: -1, gpu: 50) },
                              new HistorySession[0]);
            string path = Path.Combine(TestEnv.Home, "export.csv");

            using (var win = new StatsForm(store, new AppSettings())) win.ExportTo(path);

            byte[] raw = File.ReadAllBytes(path);
            // The file must start with the UTF-8 byte order mark.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, raw.Take(3));
            var lines = File.ReadAllLines(path, Encoding.UTF8);
            Assert.Equal("时间,平均功率W,最大W,最小W,样本数,平均CPUW,平均GPUW,平台W", lines[0]);
            // Values are written with one decimal. The missing GPU leaves an empty cell between
            // the CPU and platform columns.
            Assert.Equal(t.ToString("yyyy-MM-dd HH:mm") + ",120.0,120.0,120.0,1,40.0,,20.0", lines[1]);
            Assert.Equal(t.AddMinutes(1).ToString("yyyy-MM-dd HH:mm") + ",150.0,150.0,150.0,1,,50.0,20.0", lines[2]);
        }

        [Fact]
        public void StoreQueries_RespectDayAndMonthBoundaries()
        {
            // When today is the 1st, first and today are the same day.
            DateTime first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DateTime today = DateTime.Today;
            // One minute before the 1st is 23:59 on the last day of the previous month.
            var prev = Bucket(first.AddMinutes(-1), 120);          // last minute of last month: 1 Wh
            var start = Bucket(first, 240);                        // first minute of this month: 2 Wh
            var early = Bucket(today.AddMinutes(2), 360);          // today: 3 Wh
            var store = Store(new[] { prev, start, early }, new HistorySession[0]);

            // Any date in the previous month selects only its 1 Wh bucket.
            Assert.Equal(1, store.MonthWh(first.AddDays(-1)), 6);
            // This month holds 2 + 3 = 5 Wh, and the previous month's minute is left out.
            Assert.Equal(5, store.MonthWh(today), 6);
            // On the 1st, the 00:00 bucket is also today, giving 2 + 3 = 5 Wh instead of 3.
            Assert.Equal(today == first ? 5 : 3, store.TodayWh(), 6);

            var since = store.BucketsSince(first);
            // BucketsSince includes a bucket exactly at the given time and leaves out the one
            // before it.
            Assert.Equal(new[] { first, early.Ts }, since.Select(b => b.Ts));
            since[0].SumW = 0;   // copies: the store keeps its own
            Assert.Equal(240, store.BucketsSince(first)[0].Avg);
            // AllBuckets still holds all three buckets, including the previous month's.
            Assert.Equal(3, store.AllBuckets().Count);
        }
    }
}
