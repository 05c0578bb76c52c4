/*
 * Base view model for voice screens, holding a UI scale factor, the recognized text, the response
 * text and a serial number. The first three raise change notifications through the inherited
 * OnPropertyChanged, but SerialNum does not. ParseMessage is a virtual hook that accepts any
 * content by default.
 */
using System;
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel
{
    [DataContract]
    public class VoiceViewModelBase: ViewModelBase
    {
        private double _scaleFactor = 1.0;
        private string _recognizeString = "";
        private string _responseString = "";
        private ushort _serialNum = 0;

        /// <summary>
        /// Returns true for any content, whether or not it is parsed.
        /// </summary>
        public virtual bool ParseMessage(string content)
        {
            return true;
        }

        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                // Values above 1 are capped, so 1.5 becomes 1. Values at or below 1, including
                // zero and negatives, are stored unchanged.
                if (value > 1)
                {
                    _scaleFactor = 1;
                }
                else
                {
                    _scaleFactor = value;
                }
                OnPropertyChanged("ScaleFactor");
            }
        }

        public string RecognizeString {
            get
            {
                return _recognizeString;
            }
            set
            {
                _recognizeString = value;
                OnPropertyChanged("RecognizeString");
            }
        }

        public string ResponseString
        {
            get
            {
                return _responseString;
            }
            set
            {
                // Removes leading and trailing full-width and ASCII commas, so "，ok," becomes "ok"
                // and inner commas stay. The value must not be null, because Trim is called on it.
                value = value.Trim(new char[] { '，', ',' });
                _responseString = value;
                OnPropertyChanged("ResponseString");
            }
        }

        public ushort SerialNum {
            get { return _serialNum; }
            // Plain storage with no change notification, so bindings are not told about updates.
            set { _serialNum = value; }
        }
    }
}
