/*
 * Runs the real updater as a child process against a local HttpListener feed server, then checks
 * its exit code and the paths it requested. The constructor takes a free port, starts Serve in the
 * background, and copies the updater and its libraries to a temporary folder. It also writes a
 * config whose UpdateServerURL is that server and sets the installed version in the registry. Each
 * test calls PublishFeed before RunUpdater, and Dispose closes the server and restores the
 * registry.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Microsoft.Win32;
using TMAUpdate.Common;
using Xunit;

namespace MeetingAssistant.Tests.Updater
{
    /// <summary>
    /// TMAUpdate.exe run the way the app runs it: copied to a folder of its own with the libraries
    /// Upgrade/Updater.cs CopyAndLaunchUpdate copies beside it, the installed version in the
    /// product's registry key, and its UpdateServerURL setting pointed at a feed server on
    /// 127.0.0.1. Its exit code is the UpdateErrorCode.
    /// </summary>
    public class TMAUpdateTests : IDisposable
    {
        private const string InstalledVersion = "2.1.0";
        /// <summary>
        /// The path under UpdateServerURL that Serve answers with the published feed.
        /// </summary>
        private const string FeedPath = "/dtsw/MeetingAssistant/MeetingAssistant.xml";

        // The key the program's RegistryManager names; UpgradeChecker reads "version" there.
        private static readonly string ProductKey = (string)typeof(RegistryManager).GetField("ProductKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private readonly HttpListener _server = new HttpListener();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tmaupdate-" + Guid.NewGuid().ToString("N"));
        private readonly string _packageName = "setup-" + Guid.NewGuid().ToString("N") + ".exe";
        /// <summary>
        /// Every requested path, in order; Serve adds to it from its own task, so every read and
        /// write takes the lock.
        /// </summary>
        private readonly List<string> _requests = new List<string>();
        /// <summary>
        /// The registry's version value before the test, or null when there was none, kept for
        /// Dispose to restore.
        /// </summary>
        private readonly object _versionBefore;
        /// <summary>
        /// Null until PublishFeed runs; while it is null, Serve answers the feed path with 404.
        /// </summary>
        private string _feed;

        public TMAUpdateTests()
        {
            // Binding port 0 lets the system pick a free port, which is released at once so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server.Prefixes.Add($"http://127.0.0.1:{port}/");
            _server.Start();
            Task.Run(Serve);

            Directory.CreateDirectory(_folder);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new[] { "TMAUpdate.exe", "Newtonsoft.Json.dll", "log4net.dll", "Evritra.Voice.Common.dll" })
            {
                File.Copy(Path.Combine(bin, name), Path.Combine(_folder, name));
            }
            File.WriteAllText(Path.Combine(_folder, "TMAUpdate.exe.config"),
                $"<configuration><appSettings><add key=\"UpdateServerURL\" value=\"http://127.0.0.1:{port}/\" /></appSettings></configuration>");

            // CreateSubKey opens the product key or creates it, so the old version can be saved
            // before it is overwritten.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                _versionBefore = key.GetValue("version");
                key.SetValue("version", InstalledVersion);
                key.Flush();
            }
        }

        public void Dispose()
        {
            _server.Close();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                // When there was no version value before, none is left behind; passing false keeps
                // DeleteValue from throwing if the value is already gone.
                if (_versionBefore == null)
                {
                    key.DeleteValue("version", false);
                }
                else
                {
                    key.SetValue("version", _versionBefore);
                }
                key.Flush();
            }
            Directory.Delete(_folder, true);
            File.Delete(Path.Combine(Path.GetTempPath(), _packageName));
        }

        /// <summary>
        /// Answers the feed and the package; anything else, or a feed not set, is 404.
        /// </summary>
        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose closes the listener this call throws, which ends the loop.
                    context = await _server.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                lock (_requests)
                {
                    _requests.Add(path);
                }
                // Only the installer test writes package.exe, so in other tests a package request
                // gets 404 even when the path matches.
                string package = Path.Combine(_folder, "package.exe");
                // The feed path with _feed set gives the feed text, and /pkg/ plus this test's
                // package name with package.exe present gives its bytes. Anything else gives null
                // and therefore 404.
                byte[] body = path == FeedPath && _feed != null ? Encoding.UTF8.GetBytes(_feed)
                    : path == "/pkg/" + _packageName && File.Exists(package) ? File.ReadAllBytes(package) : null;
                if (body == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        private void PublishFeed(string version, string installArguments)
        {
            // The feed's url points back at this server under /pkg/, so a download shows up in
            // _requests.
            string url = _server.Prefixes.First() + "pkg/" + _packageName;
            _feed = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><meetingassistant>"
                + $"<title>Meeting Assistant {version}</title><version>{version}</version><url>{url}</url>"
                + $"<installArguments>{installArguments}</installArguments><forceUpdate>True</forceUpdate><needKnow>请先保存会议</needKnow>"
                + "<updateContent lang=\"zh-CN\">修复问题</updateContent><updateContent lang=\"en-US\">Fixes</updateContent>"
                + "</meetingassistant></root>";
        }

        /// <summary>
        /// The updater's exit code as the UpdateErrorCode it stands for; a Unix exit code keeps
        /// only the low 8 bits, which still tell the codes apart.
        /// </summary>
        private UpdateErrorCode RunUpdater(string argument)
        {
            using (Process process = Process.Start(new ProcessStartInfo(Path.Combine(_folder, "TMAUpdate.exe"), argument) { UseShellExecute = false }))
            {
                // Waits up to 60 s; a hung updater is killed and fails the test.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    Assert.Fail("TMAUpdate.exe did not end");
                }
                // Both the exit code and each enum value are masked to their low 8 bits before
                // they are compared; Single throws if no code matches, or if more than one does.
                return Enum.GetValues(typeof(UpdateErrorCode)).Cast<UpdateErrorCode>().Single(code => ((int)code & 0xFF) == (process.ExitCode & 0xFF));
            }
        }

        private bool PackageRequested()
        {
            lock (_requests)
            {
                return _requests.Contains("/pkg/" + _packageName);
            }
        }

        [Fact]
        public void UpdateDirect_NewerFeedVersion_RunsTheNamedPackageWithItsInstallArguments()
        {
            // The package stands in for an installer: it writes the arguments it was started with.
            var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(_folder, "package.exe") },
                "class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(a[0], string.Join(\" \", a)); } }");
            // The compiled program writes all of its arguments, joined by spaces, to the file
            // named by the first one.
            Assert.Empty(compiled.Errors);
            string marker = Path.Combine(_folder, "installed.txt");
            // Starting the install arguments with the marker path makes it the package's first
            // argument, so the file should hold exactly the marker path plus /VERYSILENT.
            PublishFeed("2.1.10", marker + " /VERYSILENT");

            Assert.Equal(UpdateErrorCode.Succeed, RunUpdater(CommandLineArgs.UpdateDirect));

            // The package may still be running after the updater exits, so this polls for up to
            // 300 × 100 ms = 30 s.
            for (int i = 0; i < 300 && !File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(marker + " /VERYSILENT", File.ReadAllText(marker));
        }

        [Fact]
        public void CheckOnly_NewerFeedVersion_FetchesNoPackage()
        {
            PublishFeed("2.2.0", "/S");

            Assert.Equal(UpdateErrorCode.Succeed, RunUpdater(CommandLineArgs.CheckOnly));
            Assert.False(PackageRequested());
        }

        [Fact]
        public void UpdateDirect_SameOrOlderFeedVersion_FetchesNoPackage()
        {
            // Same catches a <= comparison, older a != comparison.
            foreach (string version in new[] { InstalledVersion, "2.0.99" })
            {
                PublishFeed(version, "/S");

                Assert.Equal(UpdateErrorCode.Succeed, RunUpdater(CommandLineArgs.UpdateDirect));
            }
            // Checked after both runs, so a package request made for either version fails the
            // test.
            Assert.False(PackageRequested());
        }

        [Fact]
        public void UpdateDirect_MalformedFeedVersion_EndsUnknownWithoutPackage()
        {
            // A version with a letter in it has to end as ERR_Unknow and fetch no package.
            PublishFeed("2.1a", "/S");

            Assert.Equal(UpdateErrorCode.ERR_Unknow, RunUpdater(CommandLineArgs.UpdateDirect));
            Assert.False(PackageRequested());
        }

        [Fact]
        public void MissingFeed_ReportsNoUpdateInfo()
        {
            // No feed is published, so every feed request gets 404.
            Assert.Equal(UpdateErrorCode.ERR_NoUpdateInfo, RunUpdater(CommandLineArgs.CheckOnly));
            lock (_requests)
            {
                // The test expects exactly three requests for the feed path.
                Assert.Equal(3, _requests.Count(p => p == FeedPath));
            }
        }
    }
}
