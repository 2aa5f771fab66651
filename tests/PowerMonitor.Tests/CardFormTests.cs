using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Xunit;

namespace PowerMonitor.Tests
{
    public class CardFormTests
    {
        static string Snap(string name, Reading r, List<double> hist)
        {
            string path = Path.Combine(TestEnv.Init(), "card-" + Guid.NewGuid().ToString("N"), name);
            using (var card = new CardForm())
            {
                card.History = new HistoryStore();
                card.SaveSnapshot(path, r, hist, 1.5, new AppSettings());
            }
            return path;
        }

        static int DifferentPixels(string a, string b)
        {
            int n = 0;
            using (var x = new Bitmap(a))
            using (var y = new Bitmap(b))
            {
                Assert.Equal(x.Size, y.Size);
                for (int i = 0; i < x.Width; i++)
                    for (int j = 0; j < x.Height; j++)
                        if (x.GetPixel(i, j) != y.GetPixel(i, j)) n++;
            }
            return n;
        }

        [Fact]
        public void SnapshotDrawsReadingAndSparklineIntoNewFolder()
        {
            var r = new Reading { Time = DateTime.Now, TotalSm = 120, CpuSm = 45, CpuOk = true, GpuSm = 30, GpuOk = true, PlatformW = 45 };
            var hist = new List<double>();
            for (int i = 0; i < 120; i++) hist.Add(80 + 40 * Math.Sin(i / 8.0));

            string live = Snap("live.png", r, hist);
            string noHist = Snap("nohist.png", r, new List<double>());

            Assert.True(File.Exists(live));
            // The same reading without history differs only by the sparkline.
            Assert.True(DifferentPixels(live, noHist) > 500);
        }

        [Fact]
        public void SnapshotWithoutReadingStillWrites()
        {
            string none = Snap("none.png", null, new List<double>());
            var r = new Reading { Time = DateTime.Now, TotalSm = 120, CpuSm = 45, CpuOk = true, PlatformW = 45 };
            string some = Snap("some.png", r, new List<double>());

            Assert.True(File.Exists(none));
            // Placeholders, not the values of a reading.
            Assert.True(DifferentPixels(none, some) > 100);
        }
    }
}
