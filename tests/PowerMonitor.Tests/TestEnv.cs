/*
 * Points the per-user settings and history folder at a fresh temporary folder before any test
 * touches it, and runs the tests one at a time because they share that process-wide state. The
 * registry, which Mono keeps under the home folder it read at start, is moved by test.runsettings.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerMonitor.Tests
{
    static class TestEnv
    {
        public static readonly string Home;

        static TestEnv()
        {
            Home = Path.Combine(Path.GetTempPath(), "pm-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        }

        /// <summary>Call first in any test that reads or writes Paths.ConfigDir or history.</summary>
        public static string Init() { return Home; }
    }
}
