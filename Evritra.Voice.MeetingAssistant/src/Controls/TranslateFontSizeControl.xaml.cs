/*
 * Adjusts two font sizes in the shared translate view model's ConfigInstance, TranslateFontSize
 * and TranslatingFontSize, in steps of 2 kept within 6 to 72. One handler serves each pair of
 * buttons, telling the buttons apart by their Name. Each click first builds a button and mode tag
 * pair in FontChangedLudp, then changes the setting when the bound allows. Only the
 * TranslateFontSize handler raises the bubbling FontSizeChanged event.
 */
using Evritra.Voice.VoiceViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// TranslateFontSizeControl.xaml 的交互逻辑
    /// </summary>
    public partial class TranslateFontSizeControl : UserControl
    {
        /// <summary>
        /// Registered under the same name as TextSettingControl's event but owned by this type, so
        /// handlers must attach to this field to hear it.
        /// </summary>
        public static readonly RoutedEvent FontSizeChangedEvent =
           EventManager.RegisterRoutedEvent("FontSizeChanged", RoutingStrategy.Bubble,
               typeof(RoutedEventHandler), typeof(TranslateFontSizeControl));

        
        public event RoutedEventHandler FontSizeChanged
        {
            add
            {
                AddHandler(FontSizeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(FontSizeChangedEvent, value);
            }
        }

        private void RaiseFontSizeChangedEvent()
        {
            // Create a RoutedEventArgs instance.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TranslateFontSizeControl.FontSizeChangedEvent);
            // Raise the event, which will bubble up through the visual tree.
            RaiseEvent(newEventArgs);
        }
        public TranslateFontSizeControl()
        {
            InitializeComponent();
        }

        private void FontSizeBtn_Click(object sender, RoutedEventArgs e)
        {

            var button = sender as Button;
            // Read once before the change, so the bound checks below test the value as it was when
            // the click arrived.
            int fontSize = ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.TranslateFontSize;
            if (button?.Name == "SubFontSizeBtn")
            {
                    // Runs before the bound check, so a narrow click is tagged even when the size
                    // is already at 6 and stays there.
                    FontChangedLudp("FontNarrow");
                // For example 8 becomes 6, while 7 would give 5, below 6, so it stays at 7.
                if (fontSize - 2 >= 6)
             {
                    ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.TranslateFontSize -= 2;
                }
            }
            else if (button?.Name == "AddFontSizeBtn")
            {
                FontChangedLudp("FontEnlarge");
                if (fontSize + 2 <= 72)
                {
                    ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.TranslateFontSize += 2;
                }
            }
            // Raised after every click, including ones blocked by the bounds or from a button with
            // neither name.
            RaiseFontSizeChangedEvent();
        }

        /// <summary>
        /// Uses the same bounds and tags as FontSizeBtn_Click but targets TranslatingFontSize and
        /// raises no FontSizeChanged event, so only the bound setting reports the change.
        /// </summary>
        private void TranslatingFontSizeBtn_Click(object sender, RoutedEventArgs e)
        {

            var button = sender as Button;
            int fontSize = ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.TranslatingFontSize;
            if (button?.Name == "TranslatingSubFontSizeBtn")
            {
                    FontChangedLudp("FontNarrow");
                if (fontSize - 2 >= 6)
                {
                    ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.TranslatingFontSize -= 2;
                    return;
                }
            }
            else if (button?.Name == "TranslatingAddFontSizeBtn")
            {
                FontChangedLudp("FontEnlarge");
                if (fontSize + 2 <= 72)
                {
                    ViewModelManager.Instance.TranslateViewModelInstance.ConfigInstance.TranslatingFontSize += 2;
                }
            }
        }

        private void FontChangedLudp(string FontEnlargeOrNarrow)
        {
            // Tags the click "Wmode" when the translate window is in ToTopWindowState and "Ccmode"
            // in any other state.
            var modeTag = Evritra.Voice.VoiceViewModel.ViewModelManager.Instance.TranslateViewModelInstance.CurrentWindowState == Evritra.Voice.VoiceViewModel.TrancribeWindowState.ToTopWindowState ? "Wmode" : "Ccmode";

            var dps = new List<Tuple<string, string>>();
            dps.Add(new Tuple<string, string>("Button", FontEnlargeOrNarrow));
            dps.Add(new Tuple<string, string>("Mode", modeTag));
        }

    }
}
