extern alias MeetingAssistantExe;

using System;
using System.Configuration;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Xunit;
using CMSDevice = MeetingAssistantExe::Evritra.Voice.Common.CMSCloudAPI.CMSDevice;

namespace MeetingAssistant.Tests.Cloud
{
    /// <summary>
    /// The settings view's cloud-store switch through CMSDevice against the CMS stand-in: the value
    /// set is the one the device list comes back with.
    /// </summary>
    public class CMSDeviceTests : IClassFixture<CloudServer>, IDisposable
    {
        /// <summary>
        /// Read by the field initialiser, so it is taken before the constructor overwrites the
        /// setting.
        /// </summary>
        private readonly string _oldCuiBaseURL = ConfigurationManager.AppSettings["CuiBaseURL"];

        public CMSDeviceTests(CloudServer server)
        {
            CloudServer.SetAppSetting("CuiBaseURL", server.BaseUrl);
            HttpRequestAgent.CuiToken = HttpRequestAgent.GetAccessTokenAnonymous(out _, out _);
        }

        public void Dispose()
        {
            CloudServer.SetAppSetting("CuiBaseURL", _oldCuiBaseURL);
            HttpRequestAgent.CuiToken = null;
        }

        [Fact]
        public async Task TheCloudStoreSwitchSetComesBackWithTheDeviceList()
        {
            // The test expects Item2, the cloud-store flag, to be off before the switch.
            Assert.False((await CMSDevice.Instance.GetDeviceListAsync()).Item2);

            await CMSDevice.Instance.SetCloudStoreAsync(true);

            Assert.True((await CMSDevice.Instance.GetDeviceListAsync()).Item2);
        }
    }
}
