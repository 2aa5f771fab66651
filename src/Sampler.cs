/*
 * Reads CPU package power and GPU power through the hardware monitor library on a background
 * thread. Each round waits the interval currently set in AppSettings, smooths both values,
 * adds an estimate for the rest of the machine and raises Update with a Reading. A sensor that
 * gives no value is marked absent and left out of the total. Sampling and ResetSensors share a
 * lock, so a reset never meets a round half done. Failures go to the log, never to the caller.
 */
using System;
using System.Diagnostics;
using System.Threading;
using LibreHardwareMonitor.Hardware;

namespace PowerMonitor
{
    /// <summary>One sample, in watts. An absent sensor has its Ok flag false and its value -1.</summary>
    internal sealed class Reading
    {
        public DateTime Time;
        /// <summary>CPU + GPU (present ones only) + PlatformW.</summary>
        public double TotalSm;
        public double CpuSm;
        public double GpuSm;
        public bool CpuOk;
        public bool GpuOk;
        /// <summary>Estimate for board, memory, drives, fans and power-supply loss.</summary>
        public double PlatformW;
    }

    internal sealed class Sampler
    {
        /// <summary>Weight of the newest raw value in the exponential smoothing.</summary>
        private const double Alpha = 0.4;
        /// <summary>Fixed share of the platform estimate, in watts.</summary>
        private const double PlatformBaseW = 30.0;
        /// <summary>Power-supply loss, as a share of the measured CPU and GPU power.</summary>
        private const double PlatformLossShare = 0.1;

        private readonly AppSettings _cfg;
        private readonly object _lock = new object();
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Computer _computer;
        private Thread _thread;
        /// <summary>NaN means no smoothing state: the next value is taken as it is.</summary>
        private double _cpuSm = double.NaN;
        private double _gpuSm = double.NaN;

        /// <summary>Raised on the sampler thread after every round.</summary>
        public event Action<Reading> Update;

        public Sampler(AppSettings cfg)
        {
            _cfg = cfg;
        }

        public void Start()
        {
            lock (_lock) Open();
            _stop.Reset();
            _thread = new Thread(Loop);
            _thread.IsBackground = true;
            _thread.Name = "Sampler";
            _thread.Start();
        }

        /// <summary>Ends the thread (after the round in progress, if any) and closes the hardware.</summary>
        public void Stop()
        {
            _stop.Set();
            if (_thread != null) _thread.Join();
            _thread = null;
            lock (_lock) Close();
        }

        /// <summary>Closes and reopens the hardware and forgets the smoothed values.</summary>
        public void ResetSensors()
        {
            lock (_lock)
            {
                Close();
                Open();
                _cpuSm = double.NaN;
                _gpuSm = double.NaN;
            }
        }

        private void Open()
        {
            try
            {
                _computer = new Computer { IsCpuEnabled = true, IsGpuEnabled = true };
                _computer.Open();
            }
            catch (Exception x)
            {
                Paths.Log("sensors open: " + x.Message);
                _computer = null;
            }
        }

        private void Close()
        {
            try { if (_computer != null) _computer.Close(); }
            catch (Exception x) { Paths.Log("sensors close: " + x.Message); }
            _computer = null;
        }

        /// <summary>
        /// Rounds are due at fixed steps of the interval read each round, so the time a round takes
        /// does not add to the spacing; a round that overran starts the count afresh.
        /// </summary>
        private void Loop()
        {
            var clock = Stopwatch.StartNew();
            long due = 0;
            do
            {
                try
                {
                    Reading r = Sample();
                    var handler = Update;
                    if (handler != null) handler(r);
                }
                catch (Exception x) { Paths.Log("sampler: " + x.Message); }
                due += _cfg.IntervalMs;
                if (due < clock.ElapsedMilliseconds) due = clock.ElapsedMilliseconds;
            }
            while (!_stop.WaitOne((int)(due - clock.ElapsedMilliseconds)));
        }

        private Reading Sample()
        {
            lock (_lock)
            {
                double cpu = double.NaN, gpu = double.NaN;
                if (_computer != null)
                {
                    foreach (var hw in _computer.Hardware)
                    {
                        hw.Update();
                        // Only CPU and GPU are enabled, so any other hardware is a GPU.
                        bool isCpu = hw.HardwareType == HardwareType.Cpu;
                        foreach (var s in hw.Sensors)
                        {
                            if (s.SensorType != SensorType.Power || !s.Value.HasValue) continue;
                            if (isCpu && s.Name.Contains("Package")) cpu = s.Value.Value;
                            else if (!isCpu && double.IsNaN(gpu)) gpu = s.Value.Value;
                        }
                    }
                }
                _cpuSm = Smooth(_cpuSm, cpu);
                _gpuSm = Smooth(_gpuSm, gpu);

                var r = new Reading { Time = DateTime.Now };
                r.CpuOk = !double.IsNaN(_cpuSm);
                r.GpuOk = !double.IsNaN(_gpuSm);
                r.CpuSm = r.CpuOk ? _cpuSm : -1;
                r.GpuSm = r.GpuOk ? _gpuSm : -1;
                double measured = (r.CpuOk ? _cpuSm : 0) + (r.GpuOk ? _gpuSm : 0);
                r.PlatformW = PlatformBaseW + measured * PlatformLossShare;
                r.TotalSm = measured + r.PlatformW;
                return r;
            }
        }

        /// <summary>An absent value (NaN) also drops the state, so a returning sensor starts fresh.</summary>
        private static double Smooth(double previous, double raw)
        {
            if (double.IsNaN(raw) || double.IsNaN(previous)) return raw;
            return previous + Alpha * (raw - previous);
        }
    }
}
