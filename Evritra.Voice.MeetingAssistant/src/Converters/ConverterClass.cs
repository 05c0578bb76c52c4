/*
 * Value converters for WPF bindings. They turn a selected option, either a string or a
 * VoiceSourceType, into a bool for each option control, turn a string into Visibility, and map a
 * checked option back to its value. In the ConvertBack methods an unchecked option returns
 * Binding.DoNothing, so only the option being checked writes to the source.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using Evritra.Voice.Common;

namespace Evritra.Voice.MeetingAssistant.Converters
{
    /// <summary>
    /// Checks whether the bound text names the option given as ConverterParameter.
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Logger.Instance.Info("StringToBoolConverter", "Convert", "Begin and value is {0}, and parameter is {1}",value,parameter);
            bool flag=false;
            try
            {
                if (value != null)
                {
                    string setting=string.Empty;
                    if (parameter !=null)
                    {
                        setting = parameter.ToString();
                    }
                    // The three Chinese voice labels match the parameters Male, Female and Child.
                    // Any other text must equal the parameter exactly, case included, so value
                    // Fast with parameter Fast gives true. A null value gives false, and an error
                    // is logged and also gives false.
                    switch (value.ToString())
                    { 
                        case "男声":
                            if (setting == "Male")
                            {
                                flag = true;
                            }
                            break;
                        case "女声":
                            if (setting == "Female")
                            {
                                flag = true;
                            }
                            break;
                        case "童声":
                            if (setting == "Child")
                            { 
                                 flag = true;
                            }
                            break;
                        default:
                            if (setting == value.ToString())
                            {
                                flag = true;
                            }
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("StringToBoolConverter", "Convert", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("StringToBoolConverter", "Convert", "End");
            return flag;
        }

        /// <summary>
        /// Checked returns the parameter text. Unchecked leaves the source alone, as the option
        /// checked instead writes its own text; a null parameter or a non-bool value give an
        /// empty string, which is written back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result = "";
            try
            {
                if ((bool)value && parameter != null)
                {
                    result = $"{parameter}";
                }
                else if (!(bool)value)
                {
                    result = Binding.DoNothing;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("StringToBoolConverter", "ConvertBack", "Failed for {0}", e.Message);
            }
            return result;
        }
    }

    /// <summary>
    /// Hides the element for a null value or for text that is empty after ToString; whitespace such
    /// as a single space still shows it.
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// One-way only: a two-way binding through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class VoiceSourceTypeToBool : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Logger.Instance.Info("BoolToNegativeValue", "Convert", "Begin");
            // Mixing checks every option whatever the parameter. Otherwise the enum name is
            // compared case-insensitively, so Mic with parameter MIC gives true. The parameter
            // must be set.
            if (Evritra.Voice.Common.VoiceSourceType.Mixing == (Evritra.Voice.Common.VoiceSourceType)value)
            {
                return true;
            }
            else if (((Evritra.Voice.Common.VoiceSourceType)value).ToString().ToLower() == parameter.ToString().ToLower())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameters both, mic and speaker, in any case, map a checked option to Mixing,
            // Mic and Speaker.
            if (parameter.ToString().ToLower().Equals("both") && (bool)value == true)
            {
                return Evritra.Voice.Common.VoiceSourceType.Mixing;
            }
            else if (parameter.ToString().ToLower() == "mic" && (bool)value == true)
            {
                return Evritra.Voice.Common.VoiceSourceType.Mic;
            }
            else if (parameter.ToString().ToLower() == "speaker" && (bool)value == true)
            {
                return Evritra.Voice.Common.VoiceSourceType.Speaker;
            }
            // An unchecked option leaves the source to the option checked instead; an unknown
            // parameter writes Other back to the source.
            return (bool)value ? Evritra.Voice.Common.VoiceSourceType.Other : Binding.DoNothing;
        }
    }
}
