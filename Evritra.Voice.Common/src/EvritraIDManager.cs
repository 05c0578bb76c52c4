using System;
using System.Windows;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The program's front to the Evritra ID account: it holds the account data, drives the web
    /// sign-in of EvritraIDWebMgr and tells its subscribers 1 on sign-in and any other code on
    /// sign-out.
    /// </summary>
    public class EvritraIDManager
    {
        private const string ClassName = nameof(EvritraIDManager);
        private static readonly object _sLock = new object();
        private static EvritraIDManager _sInstance;

        private readonly EvritraIDData _evritraIDData = new EvritraIDData();
        private Action<int> _callbackEvent;

        private EvritraIDManager()
        {
        }

        public static EvritraIDManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new EvritraIDManager();
                        }
                    }
                }
                return _sInstance;
            }
        }

        public void Initial()
        {
            EvritraIDWebMgr.Instance.SetEvritraIDData(_evritraIDData);
            EvritraIDWebMgr.Instance.SetEvent(OnLogin, OnLogout);
        }

        /// <summary>
        /// The web sign-in needs the owner window and the folder of the browser data; the first
        /// call also starts the automatic sign-in.
        /// </summary>
        public void OwnerWindowLoaded(Window owner, string userDataFolder)
        {
            EvritraIDWebMgr.Instance.SetOwnerWindow(owner, userDataFolder);
        }

        public void SubscribeCallbackEvent(Action<int> callback)
        {
            _callbackEvent += callback;
        }

        public void UnSubscribeCallbackEvent(Action<int> callback)
        {
            _callbackEvent -= callback;
        }

        public void Login()
        {
            EvritraIDWebMgr.Instance.Login();
        }

        public void Logout()
        {
            EvritraIDWebMgr.Instance.Logout();
        }

        public bool IsLoggedIn()
        {
            return !string.IsNullOrEmpty(_evritraIDData.Token);
        }

        public EvritraIDData GetEvritraIDData()
        {
            return _evritraIDData;
        }

        public string GetRealm()
        {
            return _evritraIDData.Realm;
        }

        public string GetToken()
        {
            return _evritraIDData.Token;
        }

        public string GetUserID()
        {
            return _evritraIDData.EvritraID;
        }

        public string GetUserName()
        {
            return _evritraIDData.UserName;
        }

        public string GetNickName()
        {
            return _evritraIDData.NickName;
        }

        public string GetUserHeadImage()
        {
            return _evritraIDData.HeadImageUrl;
        }

        private void OnLogin(int code)
        {
            Logger.Instance.Info(ClassName, "OnLogin", $"code={code}");
            _callbackEvent?.Invoke(code);
        }

        /// <summary>
        /// The sign-out page reports 1 when it is done; subscribers read anything but 1 as signed out.
        /// </summary>
        private void OnLogout(int code)
        {
            Logger.Instance.Info(ClassName, "OnLogout", $"code={code}");
            _callbackEvent?.Invoke(0);
        }
    }
}
