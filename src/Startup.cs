// SKELETON: to be written by issue 4.
namespace PowerMonitor
{
    static class Startup
    {
        public static void Set(bool on) { }
        public static bool IsEnabled() { return false; }
    }
}
