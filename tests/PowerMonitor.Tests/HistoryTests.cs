using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace PowerMonitor.Tests
{
    public class HistoryTests
    {
        static string HistoryDir()
        {
            TestEnv.Init();
            string dir = Path.Combine(Paths.ConfigDir, "history");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            return dir;
        }

        static Reading At(DateTime t, double total)
        {
            return new Reading { Time = t, TotalSm = total, CpuSm = 20, GpuSm = -1, CpuOk = true, GpuOk = false, PlatformW = 30 };
        }

        [Fact]
        public void MinuteStillFillingAtAFlushIsWrittenWhole()
        {
            HistoryDir();
            var store = new HistoryStore();
            store.Load();
            DateTime m = DateTime.Today.AddHours(9);
            store.AddSample(At(m, 100), 0);
            store.Flush(false);                       // first flush: the 09:00 minute is still filling
            store.AddSample(At(m.AddSeconds(1), 100), 1);
            store.AddSample(At(m.AddSeconds(2), 100), 1);
            store.AddSample(At(m.AddMinutes(1), 50), 1);
            store.Flush(true);                        // exit

            var again = new HistoryStore();
            again.Load();
            var all = again.AllBuckets();
            Assert.Equal(new[] { 3, 1 }, all.Select(b => b.N).ToArray());
            Assert.Equal(250.0 / 3600, again.TodayWh(), 4);
        }

        [Fact]
        public void LoadDropsExpiredHistoryRewritesTheFileAndResumesThisBootsSession()
        {
            string dir = HistoryDir();
            var store = new HistoryStore();
            string sid = store.BootTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
            Directory.CreateDirectory(dir);
            string old = DateTime.Now.AddDays(-70).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            string recent = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            File.WriteAllLines(Path.Combine(dir, "power-minutes.csv"), new[] {
                old + ",120,2,60,60,0,0,0,0,0,1,0,0,0,1",
                recent + ",120,2,60,60,0,0,0,0,0,1,0,0,0,1" });
            string boot = store.BootTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            File.WriteAllLines(Path.Combine(dir, "sessions.csv"), new[] {
                sid + "," + boot + "," + boot + "," + boot + ",5,1,0,4,80," + boot + ",10" });
            store.RetentionDays = 60;
            store.Load();

            Assert.Equal(5, store.Current.Wh);
            Assert.Single(store.Sessions());
            store.AddSample(At(DateTime.Now, 3600), 1);
            store.Flush(false);
            var lines = File.ReadAllLines(Path.Combine(dir, "power-minutes.csv"));
            Assert.Equal(new[] { recent }, lines.Select(l => l.Split(',')[0]).ToArray());
            Assert.Equal(6, store.Sessions().Single().Wh, 6);
        }
    }
}
