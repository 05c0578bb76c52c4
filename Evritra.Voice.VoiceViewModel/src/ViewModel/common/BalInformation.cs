/*
 * Deserializes a balance record from JSON and derives display text from it: a localized name from
 * the type code, the end time in local time, and a remaining-time string. The remaining time is
 * the server's message when showBalanceMsg is "true"; otherwise it is half the sum of the two
 * balance values, formatted as hours and minutes.
 */
using Evritra.Voice.Localization.PresenterDisplay;
using Newtonsoft.Json;
using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    public class BalInformation
    {
        /// <summary>
        /// Keeps the raw endTime string; the getter converts it on every read.
        /// </summary>
        private string _endTimeUtc;

        [JsonProperty(PropertyName = "freeBalValue")]
        public int FreeBalValue { get; set; }

        [JsonProperty(PropertyName = "unit")]
        public string Unit { get; set; }

        [JsonProperty(PropertyName = "balValue")]
        public int BalValue { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string BalType { get; set; }

        [JsonProperty(PropertyName = "beginTime")]
        public string BeginTime { get; set; }

        [JsonProperty(PropertyName = "endTime")]
        public string EndTime
        {
            get
            {
                // Parsing uses the current culture; a null or unparsable value gives an empty
                // string.
                if (DateTime.TryParse(_endTimeUtc, out DateTime time))
                {
                    return time.ToLocalTime().ToString();
                }
                return string.Empty;
            }
            set
            {
                _endTimeUtc = value;
            }
        }


        [JsonProperty(PropertyName = "showBalanceMsg")]
        public string ShowMessage { get; set; }

        [JsonProperty(PropertyName = "balanceMsg")]
        public string BalanceMessage { get; set; }

        public string BalName
        {
            get
            {
                // Any type other than these two codes, including null, yields an empty name.
                if ("DEVICE_BAL".Equals(BalType))
                {
                    return StringResources.Setting_DeviceTime;
                }

                if ("USER_BAL".Equals(BalType))
                {
                    return StringResources.Setting_AccountTime;
                }
                return "";
            }
        }

        public bool IsPriority
        {
            get
            {
                return "DEVICE_BAL".Equals(BalType);
            }
        }

        public string AllBalance
        {
            get
            {
                return GetAllBalance();
            }
        }

        /// <summary>
        /// The balance in seconds that AllBalance shows.
        /// </summary>
        public int AllBalanceValue => (FreeBalValue + BalValue) / 2;

        public string AllBalanceStr => AllBalance;

        private string GetAllBalance()
        {
            // Exact, case-sensitive match; the message is then returned as is, even when null.
            if ("true".Equals(ShowMessage))
            {
                return BalanceMessage;
            }

            // Example: values summing to 7500 give balance 3750, so h=1, m=62-60=2 and seconds=30,
            // shown as "1 " + HourStr + "2 " + MinutesStr with a trailing space; leftover seconds
            // are dropped.
            int balance = (FreeBalValue + BalValue) / 2;
            int seconds = balance % 60;

            string hours = "";
            string mins = "";

            int h = balance / 60 / 60;
            int m = balance / 60 - h * 60;

            hours = h > 0 ? string.Format("{0} " + StringResources.HourStr, h) : "";
            mins = m > 0 ? string.Format("{0} " + StringResources.MinutesStr, m) : "";
            string remainingTime = string.Format("{0} ", hours + mins);

            // Under one minute, leftover seconds show the less-than-one-minute text, while a zero
            // or negative balance shows 0 minutes.
            if (string.IsNullOrEmpty(hours) && string.IsNullOrEmpty(mins))
            {
                if (seconds > 0)
                {
                    remainingTime = string.Format(StringResources.Setting_LessThan + "1" + StringResources.MinutesStr);
                }
                else
                {
                    remainingTime = string.Format("0 " + StringResources.MinutesStr);
                }
            }

            return remainingTime;
        }
    }
}
