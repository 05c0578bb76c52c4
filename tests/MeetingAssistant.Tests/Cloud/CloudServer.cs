using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using MeetingAssistant.Tests.VoiceEngine;

namespace MeetingAssistant.Tests.Cloud
{
    /// <summary>
    /// The cloud stand-in, stubs/server/cloud_server.py, run for one test class on a free port of
    /// 127.0.0.1. Where the run has made the certificate for the fixed https names (see the README),
    /// it also answers those names on port 443. It is stopped when the class ends.
    /// </summary>
    public sealed class CloudServer : IDisposable
    {
        private const string TlsFolder = "/etc/ssl/cloud-standin/";
        private readonly Process _process;

        public string BaseUrl { get; }

        /// <summary>
        /// The update feed file the server serves; a test writes it.
        /// </summary>
        public string Feed { get; } = Path.Combine(Path.GetTempPath(), "feed-" + Guid.NewGuid().ToString("N") + ".xml");

        /// <summary>
        /// The CMS server's device types (JSON) that the server lists; a test writes it.
        /// </summary>
        public string Devices { get; } = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N") + ".json");

        public CloudServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string arguments = $"{RepoFile("stubs/server/cloud_server.py")} --port {port} --feed {Feed} --devices {Devices}"
                + $" --client-assembly \"{typeof(Evritra.Voice.Common.UDSAuth).Assembly.Location}\"";
            if (File.Exists(TlsFolder + "key.pem"))
            {
                arguments += $" --tls-port 443 --cert {TlsFolder}cert.pem --key {TlsFolder}key.pem";
            }
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _process.BeginErrorReadLine();
            var ready = Task.Run(() => _process.StandardOutput.ReadLine());
            if (!ready.Wait(TimeSpan.FromSeconds(30)) || ready.Result != "ready")
            {
                Dispose();
                throw new InvalidOperationException("the cloud stand-in did not start");
            }
            BaseUrl = $"http://127.0.0.1:{port}/";
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit(10000);
            _process.Dispose();
            File.Delete(Feed);
            File.Delete(Devices);
        }

        /// <summary>
        /// The test's own call that gives the account a balance, in seconds of speech.
        /// </summary>
        public void GiveBalance(int seconds)
        {
            using (var client = new WebClient())
            {
                client.UploadString(BaseUrl + "standin/balance", "{\"seconds\":" + seconds + "}");
            }
        }

        public static string RepoFile(string path)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, path)))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, path);
        }

        /// <summary>
        /// Points a setting of the program's config at another value (or none) for this process, in
        /// the configuration Mono's configuration system holds (the tests run under Mono).
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            config.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
        }

        /// <summary>
        /// A two-channel 16 kHz recording with the 46-byte header the native recorder writes:
        /// "go forward ten meters" on the left (microphone) from 5 s, "ten of clubs" on the right
        /// (speaker) from 8.5 s, then a second of silence. Until the server confirms a live session
        /// the engine keeps only the first 2 s of captured audio and drops what follows, so the speech
        /// starts late enough for the session to be running.
        /// </summary>
        public static byte[] StereoRecording()
        {
            short[] left = Samples("goforward.wav", 80000);
            short[] right = Samples("tenofclubs.wav", 136000);
            int frames = Math.Max(left.Length, right.Length) + 16000;
            Array.Resize(ref left, frames);
            Array.Resize(ref right, frames);
            return VoiceWavReaderTests.StereoWav(left, right);
        }

        /// <summary>
        /// The 16 kHz mono samples of a test clip (from Debian's pocketsphinx-testdata), after the
        /// given number of silent samples.
        /// </summary>
        private static short[] Samples(string clip, int silence)
        {
            byte[] wav = File.ReadAllBytes(RepoFile("tests/MeetingAssistant.Tests/Cloud/Data/" + clip));
            var samples = new short[silence + (wav.Length - 44) / 2];
            Buffer.BlockCopy(wav, 44, samples, silence * 2, wav.Length - 44 - wav.Length % 2);
            return samples;
        }
    }
}
