/*
 * Points the per-user folders (settings, history, the registry that Mono keeps in files) at a
 * fresh temporary folder before any test touches them, and runs the tests one at a time because
 * they share that process-wide state.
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
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        /// <summary>Call first in any test that reads or writes Paths.ConfigDir or the registry.</summary>
        public static string Init() { return Home; }
    }
}
