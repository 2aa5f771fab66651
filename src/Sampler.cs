// SKELETON: to be written by issue 3.
using System;
namespace PowerMonitor
{
    internal sealed class Reading
    {
        public DateTime Time;
        public double TotalSm, CpuSm, GpuSm, PlatformW;
        public bool CpuOk, GpuOk;
    }

    internal sealed class Sampler
    {
        public event Action<Reading> Update;
        public Sampler(AppSettings cfg) { }
        public void Start() { }
        public void Stop() { }
        public void ResetSensors() { }
    }
}
