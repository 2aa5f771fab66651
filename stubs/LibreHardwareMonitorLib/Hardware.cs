// SKELETON: to be written by issue 3.
namespace LibreHardwareMonitor.Hardware
{
    public class Computer { }
}
