/*
 * STAND-IN for the LibreHardwareMonitorLib package (not served by the package registry here).
 * It stands in for the power sensors of the machine: only the members PowerMonitor's Sampler
 * calls, written from those calls. The watts come from a text file named by the environment
 * variable POWERMONITOR_SENSORS, with lines such as "CPU 35" and "GPU 120" (watts, '.' as the
 * decimal point). Each hardware Update() re-reads the file; no file, or no line for a device,
 * leaves that device's power sensor without a value (the sensor is absent).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LibreHardwareMonitor.Hardware
{
    public enum HardwareType { Cpu, GpuNvidia }

    public enum SensorType { Power }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    /// <summary>The machine: one CPU and one GPU, each with a single power sensor.</summary>
    public class Computer
    {
        private readonly List<IHardware> _hardware = new List<IHardware>();

        public bool IsCpuEnabled { get; set; }
        public bool IsGpuEnabled { get; set; }
        public IList<IHardware> Hardware { get { return _hardware; } }

        public void Open()
        {
            _hardware.Clear();
            if (IsCpuEnabled) _hardware.Add(new FileHardware(HardwareType.Cpu, "CPU", "CPU Package"));
            if (IsGpuEnabled) _hardware.Add(new FileHardware(HardwareType.GpuNvidia, "GPU", "GPU Power"));
        }

        public void Close()
        {
            _hardware.Clear();
        }
    }

    /// <summary>A device whose power sensor takes its watts from the line starting with its key.</summary>
    internal sealed class FileHardware : IHardware, ISensor
    {
        private readonly string _key;

        public FileHardware(HardwareType type, string key, string sensorName)
        {
            HardwareType = type;
            _key = key;
            Name = sensorName;
        }

        public HardwareType HardwareType { get; private set; }
        public ISensor[] Sensors { get { return new ISensor[] { this }; } }
        public SensorType SensorType { get { return SensorType.Power; } }
        public string Name { get; private set; }
        public float? Value { get; private set; }

        public void Update()
        {
            Value = null;
            string path = Environment.GetEnvironmentVariable("POWERMONITOR_SENSORS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                float watts;
                if (parts.Length >= 2 && string.Equals(parts[0], _key, StringComparison.OrdinalIgnoreCase)
                    && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out watts))
                {
                    Value = watts;
                }
            }
        }
    }
}
