// SKELETON: to be written by issue 4.
namespace PowerMonitor
{
    static class TrayPromote
    {
        public static bool Apply(string exePath) { return false; }
    }
}
