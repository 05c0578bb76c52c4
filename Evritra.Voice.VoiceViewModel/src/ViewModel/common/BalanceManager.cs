using Evritra.Voice.Common;
using Evritra.Voice.Common.Http;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    /// <summary>
    /// The account's speech time, as the balance server (the payment address of HttpRequestAgent)
    /// reports it, and the purchase prompts. Until the server answers with a balance the account
    /// has none: a failed or empty answer leaves a zero balance.
    /// </summary>
    public class BalanceManager
    {
        private const string ClassName = nameof(BalanceManager);
        public const string BalancePath = "fusionservice/payment/v1.0/balance";
        private static readonly BalanceManager _instance = new BalanceManager();

        public static BalanceManager Instance => _instance;

        /// <summary>
        /// The balance pool in use (the device pool before the account pool); null before the first
        /// request.
        /// </summary>
        public BalInformation CurrentAccount { get; private set; }

        /// <summary>
        /// Asks the balance server for the pools {"data":[BalInformation...]} of the signed-in
        /// account (tokenCUI header); without forceRefresh a known balance is kept.
        /// </summary>
        public async Task GetAvailableTimeAsync(bool forceRefresh)
        {
            if (!forceRefresh && CurrentAccount != null)
            {
                return;
            }

            var headers = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(HttpRequestAgent.CuiToken))
            {
                headers.Add("tokenCUI", HttpRequestAgent.CuiToken);
            }
            string result = await new HttpUtil().GetAsync(HttpRequestAgent.CuiBaseURL + BalancePath, null, headers);

            List<BalInformation> pools = null;
            try
            {
                pools = string.IsNullOrEmpty(result) ? null : JObject.Parse(result)["data"]?.ToObject<List<BalInformation>>();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAvailableTimeAsync", "Failed for {0}", ex.Message);
            }

            CurrentAccount = pools?.OrderByDescending(pool => pool.IsPriority).FirstOrDefault() ?? new BalInformation();
            Logger.Instance.Info(ClassName, "GetAvailableTimeAsync", "Balance={0}", CurrentAccount.AllBalanceValue);
        }

        /// <summary>
        /// Tells the user that the speech time is used up; agreeing opens the purchase page.
        /// </summary>
        public void PromptForNoBalance(Common.ViewType viewType, object data)
        {
            Logger.Instance.Info(ClassName, "PromptForNoBalance", "From {0}", viewType);
            ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs
            {
                ToView = VoiceViewModel.ViewType.BalanceNotEnoughDialog,
                Title = StringResources.ApplicationName,
                MainMessage = StringResources.ServiceExpiredReminder,
                YesBtn_Text = StringResources.TranscribePurchase,
                NoBtn_Text = StringResources.Dialog_Cancel,
                MessageDialogType = Dialog_Type.BalanceAlarmReminder,
                Placement = viewType == Common.ViewType.TranslateSubtitle ? EM_Placement.BottomRightScreen : EM_Placement.CenterOwner,
                Data = data
            });
        }

        /// <summary>
        /// Opens the purchase page that the payment server names.
        /// </summary>
        public void StartPurchase()
        {
            Logger.Instance.Info(ClassName, "StartPurchase", "Begin");
            ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs { ToView = VoiceViewModel.ViewType.Recharge });
        }
    }
}
