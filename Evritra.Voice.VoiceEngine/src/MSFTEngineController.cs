/*
 * Provides one lazily created MSFTEngineController through Instance. Instance uses double-checked
 * locking on _sLock, so concurrent first calls still produce a single object. The constructor has
 * no access modifier and is therefore private, which leaves Instance as the only way to obtain the
 * object.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;


namespace Evritra.Voice.VoiceEngine
{
    class MSFTEngineController
    {
        #region

        private static object _sLock = new object();
        private static MSFTEngineController _sInstance = null;
        private static string ClassName = typeof(MSFTEngineController).Name;

        #endregion

        #region Constructor

        MSFTEngineController()
        {
        }
        #endregion


        public static MSFTEngineController Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new MSFTEngineController();
                        }
                    }
                }
                return _sInstance;
            }
        }
    }
}
