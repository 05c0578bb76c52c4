using Evritra.Voice.Common;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Evritra.Voice.VoiceViewModel.Common
{
    /// <summary>
    /// The app's side of the pipe to the Windows service: it registers as the meeting assistant
    /// through ChannelClient and sends ClientMessages (e.g. LaunchAppInUser) as JSON.
    /// </summary>
    public class ClientMessageController
    {
        private const string ClassName = nameof(ClientMessageController);
        private static readonly ClientMessageController _instance = new ClientMessageController();
        private readonly object _channelLock = new object();

        public static ClientMessageController Instance => _instance;

        /// <summary>
        /// Connects and registers on a worker thread, since the channel waits for the service.
        /// </summary>
        public void Initial()
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin");
            Task.Run(() => EnsureRegistered());
        }

        public bool SendMessageToWinService(ClientMessage message, MessageCallback callback)
        {
            if (!EnsureRegistered())
            {
                Logger.Instance.Error(ClassName, "SendMessageToWinService", "Not registered, dropped {0}", message.Command);
                return false;
            }
            return ChannelClient.Instance.SendMessage(JsonConvert.SerializeObject(message), callback);
        }

        private bool EnsureRegistered()
        {
            lock (_channelLock)
            {
                if (ChannelClient.Instance.State == Evritra.Voice.DataModels.ChannelState.Registered)
                {
                    return true;
                }
                bool registered = ChannelClient.Instance.StartChannel(ClientType.MeetingAssistant);
                Logger.Instance.Info(ClassName, "EnsureRegistered", "Registered={0}", registered);
                return registered;
            }
        }
    }
}
