/*
 * Runs the Sampler against the stand-in sensors: each test writes the file that
 * POWERMONITOR_SENSORS names and reads the Readings that the Update event raises.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;

namespace PowerMonitor.Tests
{
    public class SamplerTests : IDisposable
    {
        private readonly string _file;
        private readonly AppSettings _cfg = new AppSettings { IntervalMs = 40 };
        private readonly Sampler _sampler;
        private readonly BlockingCollection<Reading> _readings = new BlockingCollection<Reading>();

        /// <summary>
        /// xUnit builds a new instance of this class for every test and calls Dispose after it, so
        /// each test gets its own sensor file, settings object, Sampler and reading queue.
        /// </summary>
        public SamplerTests()
        {
            // The GUID in the name gives each test a file of its own under the shared temporary
            // home, so a file left by an earlier test is never read.
            _file = Path.Combine(TestEnv.Init(), "sensors-" + Guid.NewGuid().ToString("N") + ".txt");
            // The variable is set before the Sampler is built or started, and Dispose clears it so
            // later tests do not inherit this path.
            Environment.SetEnvironmentVariable("POWERMONITOR_SENSORS", _file);
            _sampler = new Sampler(_cfg);
            // The queue fills from the Update event and the tests take from it with a timeout, so
            // they can wait on readings without polling the Sampler.
            _sampler.Update += r => _readings.Add(r);
        }

        public void Dispose()
        {
            // Stop runs even when a test never started sampling or already stopped it, and even
            // after a failed assertion.
            _sampler.Stop();
            Environment.SetEnvironmentVariable("POWERMONITOR_SENSORS", null);
        }

        private Reading Next()
        {
            Reading r;
            // The 5 s timeout turns a silent sampler into a failed test instead of a hung run.
            Assert.True(_readings.TryTake(out r, 5000), "no reading within 5 s");
            return r;
        }

        /// <summary>The first of the next 50 readings that meets the condition.</summary>
        private Reading Until(Func<Reading, bool> condition)
        {
            // At the 40 ms interval, 50 readings is about 2 s of sampling before the test gives
            // up.
            for (int i = 0; i < 50; i++)
            {
                Reading r = Next();
                if (condition(r)) return r;
            }
            throw new Xunit.Sdk.XunitException("condition not met within 50 readings");
        }

        /// <summary>The first reading sampled after the given moment.</summary>
        private Reading After(DateTime t)
        {
            // The strict comparison skips readings that were queued or sampled before a change the
            // test has just made.
            return Until(r => r.Time > t);
        }

        private static void AssertTotal(Reading r)
        {
            // The total must be the platform figure plus only the sensors marked Ok. For example,
            // CPU 35 and GPU 120 with platform P give 155 + P, while an absent sensor adds nothing
            // whatever value it holds; the match is checked to 6 decimal places.
            Assert.True(r.PlatformW > 0);
            double parts = (r.CpuOk ? r.CpuSm : 0) + (r.GpuOk ? r.GpuSm : 0);
            Assert.Equal(parts + r.PlatformW, r.TotalSm, 6);
        }

        [Fact]
        public void FileWattsBecomeSmoothedReadingsUntilStop()
        {
            File.WriteAllText(_file, "CPU 35\nGPU 120\n");
            // The start time is taken before Start, so the first reading's time has to fall
            // between it and the moment that reading is checked.
            DateTime started = DateTime.Now;
            _sampler.Start();
            Reading r = Next();
            Assert.InRange(r.Time, started, DateTime.Now);
            Assert.True(r.CpuOk && r.GpuOk);
            // The first reading already equals the file value, so smoothing starts from the first
            // sample rather than from zero.
            Assert.Equal(35, r.CpuSm, 3);
            Assert.Equal(120, r.GpuSm, 3);
            AssertTotal(r);

            // A step in the file shows as a smoothed approach, not a jump.
            File.WriteAllText(_file, "CPU 85\nGPU 120\n");
            r = Until(x => x.CpuSm != 35);
            // The first changed reading must lie strictly between the old and new values, showing
            // a partial step from 35 towards 85.
            Assert.InRange(r.CpuSm, 36, 84);
            // Twelve more rounds (about 0.5 s) must bring the smoothed value to 85 when rounded to
            // whole watts.
            for (int i = 0; i < 12; i++) r = Next();
            Assert.Equal(85, r.CpuSm, 0);
            AssertTotal(r);

            _sampler.Stop();
            // After Stop the queue is drained, then a 200 ms wait (five intervals) must add
            // nothing.
            while (_readings.TryTake(out r)) { }
            System.Threading.Thread.Sleep(200);
            Assert.Empty(_readings);
        }

        [Theory]
        [InlineData("CPU 35\n", true, false)]
        [InlineData("GPU 120\n", false, true)]
        [InlineData(null, false, false)]
        public void AbsentSensorIsMarkedAndLeftOutOfTheTotal(string text, bool cpuOk, bool gpuOk)
        {
            // The null case writes no file at all, so both sensors are absent and the total is the
            // platform figure alone.
            if (text != null) File.WriteAllText(_file, text);
            _sampler.Start();
            Reading r = Next();
            Assert.Equal(cpuOk, r.CpuOk);
            Assert.Equal(gpuOk, r.GpuOk);
            AssertTotal(r);
        }

        [Fact]
        public void SensorRemovedWhileRunningIsAbsentAndReturnsUnsmoothed()
        {
            File.WriteAllText(_file, "CPU 35\nGPU 120\n");
            _sampler.Start();
            Next();
            File.WriteAllText(_file, "CPU 35\n");
            // Until is used because the removal only shows from the next round that rereads the
            // file.
            Reading r = Until(x => !x.GpuOk);
            AssertTotal(r);
            File.WriteAllText(_file, "CPU 35\nGPU 60\n");
            r = Until(x => x.GpuOk);
            // The returning GPU reads 60 at once, not a value smoothed down from the earlier 120.
            Assert.Equal(60, r.GpuSm, 3);
        }

        [Fact]
        public void IntervalIsReadEveryRound()
        {
            File.WriteAllText(_file, "CPU 35\n");
            _sampler.Start();
            Reading a = Next(), b = Next();
            // The wide 20–200 ms window around the 40 ms interval allows for timer and scheduling
            // jitter.
            Assert.InRange((b.Time - a.Time).TotalMilliseconds, 20, 200);

            // The settings object the Sampler was built with is changed while it runs. After then
            // skips readings taken under the old interval, so the next gap must be near 400 ms.
            _cfg.IntervalMs = 400;
            b = After(DateTime.Now);
            Reading c = Next();
            Assert.InRange((c.Time - b.Time).TotalMilliseconds, 350, 700);
        }

        [Fact]
        public void ResetSensorsDropsTheSmoothing()
        {
            File.WriteAllText(_file, "CPU 35\nGPU 120\n");
            _sampler.Start();
            Next();
            File.WriteAllText(_file, "CPU 85\nGPU 20\n");
            // The file is rewritten before the reset, so the next fresh reading must show the new
            // values directly, with no approach from 35 and 120.
            _sampler.ResetSensors();
            Reading r = After(DateTime.Now);
            Assert.Equal(85, r.CpuSm, 3);
            Assert.Equal(20, r.GpuSm, 3);
        }

        [Fact]
        public void FailingHandlerIsLoggedAndSamplingGoesOn()
        {
            File.WriteAllText(_file, "CPU 35\n");
            // A second handler throws on every reading, while the handler added in the constructor
            // keeps filling the queue.
            _sampler.Update += r => { throw new InvalidOperationException("handler broke"); };
            _sampler.Start();
            Next();
            // Two readings prove that sampling went on after the first exception; the message must
            // then appear in the log file.
            Next();
            Assert.Contains("handler broke", File.ReadAllText(Paths.LogFile));
        }
    }
}
