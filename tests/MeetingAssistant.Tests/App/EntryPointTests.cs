extern alias MeetingAssistantExe;

using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using EntryPoint = MeetingAssistantExe::Evritra.Voice.MeetingAssistant.EntryPoint;
using Xunit;

namespace MeetingAssistant.Tests.AppStart
{
    /// <summary>
    /// The start logic of EntryPoint that runs below WPF: the argument it hands to the app, the toast check
    /// and the DLL gate (allowlist and signatures). EntryPoint reads the process command line itself
    /// (Environment.GetCommandLineArgs), so the tests set it through the Mono runtime, as Windows would hand
    /// it over, and put it back afterwards. (The toast arguments are parsed on a thread that also touches
    /// EntryPoint's cached WPF delegates, so that path does not load under Mono. MeetingAssistant.exe comes
    /// in under the alias MeetingAssistantExe, as its update checker has the same name as the updater's.)
    /// </summary>
    public class EntryPointTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        private readonly string[] mOldArgs = Environment.GetCommandLineArgs();

        public void Dispose()
        {
            mono_runtime_set_main_args(mOldArgs.Length, mOldArgs);
        }

        private static T Call<T>(string method, params object[] args)
        {
            return (T)typeof(EntryPoint).GetMethod(method, Private).Invoke(null, args);
        }

        private static string PickedArgument(params string[] commandLine)
        {
            var process = new string[commandLine.Length + 1];
            process[0] = "MeetingAssistant.exe";
            commandLine.CopyTo(process, 1);
            mono_runtime_set_main_args(process.Length, process);
            // The args parameter is not read: the process command line is.
            return Call<string>("GetCommandLineArgs", new object[] { new string[0] });
        }

        [Theory]
        [InlineData("amm:translation")]
        [InlineData("amm:subtitle")]
        [InlineData("amm:restart")]
        [InlineData("amm:silent")]
        [InlineData("FromSmartKey")]
        public void EachStartFormIsHandedToTheApp(string form)
        {
            Assert.Equal(form, PickedArgument("-other", form));
        }

        [Fact]
        public void FirstArgumentHoldingAFormIsHandedOnWhole()
        {
            Assert.Equal("tma:amm:subtitle;x", PickedArgument("tma:amm:subtitle;x", "FromSmartKey"));
        }

        [Fact]
        public void OtherArgumentsGiveAPlainStart()
        {
            // The watchdog's "-smart_key N" start is not one of the forms.
            Assert.Equal("", PickedArgument("-smart_key", "1"));
            Assert.Equal("", PickedArgument());
        }

        [Theory]
        [InlineData(true, "-toastactivated")]
        [InlineData(false, "-ToastActivated:1")]
        public void ToastStartIsTheExactSwitchInAnyCase(bool expected, string arg)
        {
            Assert.Equal(expected, Call<bool>("IsToastActived", new object[] { new[] { "amm:restart", arg } }));
        }

        /// <summary>
        /// The DLL gate looks at the program's own folder: under xunit that is the shadow copy of
        /// MeetingAssistant.exe, alone in its folder, so each test adds the files it needs and removes them.
        /// </summary>
        private static bool IsDllSignedWith(params string[] dllNames)
        {
            string folder = Path.GetDirectoryName(typeof(EntryPoint).Assembly.Location);
            try
            {
                foreach (var name in dllNames)
                {
                    File.WriteAllText(Path.Combine(folder, name), "");
                }
                return Call<bool>("IsDllSigned");
            }
            finally
            {
                foreach (var name in dllNames)
                {
                    File.Delete(Path.Combine(folder, name));
                }
            }
        }

        [Fact]
        public void OnlyAllowlistedDllsBesideTheProgramLetItStart()
        {
            Assert.True(IsDllSignedWith("Newtonsoft.Json.dll", "VoiceViewModel.dll"));
            Assert.False(IsDllSignedWith("Newtonsoft.Json.dll", "Unlisted.dll"));
        }

        [Fact]
        public void NativeDllThatCannotBeVerifiedEndsTheStart()
        {
            // ludp.dll must be signed by the program's own publisher; here nothing can vouch for it.
            Assert.False(IsDllSignedWith("ludp.dll"));
        }
    }
}
