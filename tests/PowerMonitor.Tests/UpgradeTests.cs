/*
 * The upgrade window's helpers: the INI reader, the version list reader and the download from a
 * server on 127.0.0.1 (an HttpListener started here), including the server-down path the window
 * relies on to still open; and the window's comparison of the installed and the new version list.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PowerMonitor.Upgrade;
using Xunit;

namespace PowerMonitor.Tests
{
    /// <summary>
    /// Tests for the upgrade helpers and the upgrade window. OperateClass.ReadString is checked
    /// against a small INI file, SelectXML against a two-entry version list, and Download against
    /// an HttpListener on a free loopback port that answers only one path. The window is opened
    /// with its two list paths pointed at temporary files, and its shown latest version and static
    /// slUpgrade list are checked. Each test writes into its own fresh temporary folder, so no
    /// files are shared between them.
    /// </summary>
    public class UpgradeTests
    {
        static string TempDir()
        {
            // The Guid in "N" form makes a new folder name on every call, and the folder is left
            // in place afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "pm-upgrade-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static int FreePort()
        {
            // Port 0 lets the system pick an unused loopback port; the probe is stopped so the
            // HttpListener can bind that port next.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The cases show that section and key names match regardless of case, spaces around '='
        /// are dropped, an empty value comes back as "" rather than the default, and each key is
        /// looked up only in its own section.
        /// </summary>
        [Theory]
        [InlineData("UpgradeSet", "Server", "http://127.0.0.1:8000/")]
        [InlineData("upgradeset", "PWD", "secret")]
        [InlineData("UpgradeSet", "UserID", "")]
        [InlineData("UpgradeSet", "Missing", "dflt")]
        [InlineData("Other", "Pwd", "other")]
        [InlineData("NoSection", "Server", "dflt")]
        public void ReadStringFindsKeyInItsSectionOrGivesDefault(string section, string key, string expected)
        {
            string ini = Path.Combine(TempDir(), "UpgradeSet.ini");
            File.WriteAllText(ini, "; settings\n[UpgradeSet]\nServer = http://127.0.0.1:8000/\nUserID=\nPwd=secret\n\n[Other]\nPwd=other\n");
            Assert.Equal(expected, new OperateClass().ReadString(section, key, "dflt", ini));
        }

        [Fact]
        public void ReadStringGivesDefaultWithoutFile()
        {
            Assert.Equal("dflt", new OperateClass().ReadString("UpgradeSet", "Server", "dflt", Path.Combine(TempDir(), "none.ini")));
        }

        [Fact]
        public void SelectXmlMapsVersionsToFilesAndThrowsWhenMissing()
        {
            string xml = Path.Combine(TempDir(), "Update.xml");
            File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Update>\n  <Version No=\"1.0.0.001\">PowerMonitor.exe</Version>\n  <Version No=\"1.0.0.002\">Extra.dll</Version>\n</Update>\n");
            var versions = new OperateClass().SelectXML(xml);
            Assert.Equal(2, versions.Count);
            Assert.Equal("PowerMonitor.exe", versions["1.0.0.001"]);
            Assert.Equal("Extra.dll", versions["1.0.0.002"]);
            // Upgrader catches this when the server's list did not arrive.
            Assert.ThrowsAny<Exception>(() => new OperateClass().SelectXML(xml + ".missing"));
        }

        [Fact]
        public void DownloadFetchesFromServerAndFailsWithoutOne()
        {
            int port = FreePort();
            string server = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(server);
            listener.Start();
            var serve = new Thread(() =>
            {
                try
                {
                    // Once listener.Stop runs, GetContext throws, and the empty catch ends this
                    // thread.
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes("new version");
                        // Only this exact path gets a body; any other path gets a 404 with no
                        // body.
                        if (context.Request.Url.AbsolutePath != "/Update/TestMonitor/PowerMonitor.exe")
                        {
                            context.Response.StatusCode = 404;
                            body = new byte[0];
                        }
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            serve.IsBackground = true;
            serve.Start();
            string local = Path.Combine(TempDir(), "NewVersion");
            try
            {
                var operate = new OperateClass();
                // The path "Update/TestMonitor/" plus the file name gives the one path the server
                // answers, so this download succeeds.
                Assert.True(operate.Download(local, "PowerMonitor.exe", server, "user", "pwd", "Update/TestMonitor/"));
                Assert.Equal("new version", File.ReadAllText(Path.Combine(local, "PowerMonitor.exe")));
                // Other.dll gets a 404, so Download must return false and leave no file behind.
                Assert.False(operate.Download(local, "Other.dll", server, "", "", "Update/TestMonitor/"));
                Assert.False(File.Exists(Path.Combine(local, "Other.dll")));
            }
            finally
            {
                listener.Stop();
            }
            // With the listener stopped, nothing answers on the port, and Download has to report
            // false rather than throw. The window relies on this to still open when the server is
            // down.
            Assert.False(new OperateClass().Download(local, "PowerMonitor.exe", server, "", "", "Update/"));
        }

        static void WriteVersions(string path, params string[] versions)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<Update>" + string.Concat(versions.Select(v => "<Version No=\"" + v + "\">f" + v + ".dll</Version>")) + "</Update>");
        }

        /// <summary>Opens the window on the given lists (the server's list as if fetched), answering No to any prompt.</summary>
        static string LatestShown(string[] installed, string[] offered)
        {
            // The new list goes in a NewVersion subfolder, which WriteVersions creates.
            string dir = TempDir(), oldXml = Path.Combine(dir, "Update.xml"), newXml = Path.Combine(dir, "NewVersion", "Update.xml");
            WriteVersions(oldXml, installed);
            WriteVersions(newXml, offered);
            // The timer only ticks while a message loop runs. If the window shows a modal prompt
            // during Show, the timer closes every open form except the upgrader, so Show can
            // return.
            var closer = new System.Windows.Forms.Timer { Interval = 200 };
            using (var upgrader = new Upgrader())
            {
                // The window's paths lie beside the test host (with backslashes); point them at this folder.
                typeof(Upgrader).GetField("strOldXmlName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(upgrader, oldXml);
                typeof(Upgrader).GetField("strNewXmlName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(upgrader, newXml);
                closer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != upgrader).ToList()) f.Close(); };
                closer.Start();
                upgrader.Show();
                closer.Dispose();
                // The search includes nested controls, and the first match's text is the version
                // the window shows as latest.
                return upgrader.Controls.Find("txtLastVersion", true)[0].Text;
            }
        }

        [Fact]
        public void UpgraderComparesWithTheHighestInstalledVersionAndShowsTheLatestNewOne()
        {
            LatestShown(new[] { "1.0.0.001", "1.0.0.002" }, new[] { "1.0.0.001", "1.0.0.002" });
            // slUpgrade is static, so it is read right after the LatestShown call that filled it.
            Assert.Empty(Upgrader.slUpgrade);   // 1.0.0.002 is installed: nothing to offer

            Assert.Equal("1.0.0.003", LatestShown(new[] { "1.0.0.001" }, new[] { "1.0.0.001", "1.0.0.002", "1.0.0.003" }));
            Assert.Equal(new[] { "1.0.0.002", "1.0.0.003" }, Upgrader.slUpgrade.Keys);
        }
    }
}
