/*
 * A WPF control that switches a tag between a read-only text block (TagContentTBK) and an edit box
 * (TagContentTB) with its operation panel (SpOperation). Entering edit mode saves the current text
 * in TagTextBeforeEdit, and Cancel restores it. Save only switches back to display mode. When the
 * edit box loses keyboard focus, the control checks which button now has focus and runs that
 * button's action, passing DataContext to any bound Command. Key and text-input handlers block
 * Ctrl+V and Ctrl+X and hold the text near 150 characters.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public partial class TagItemEditControl : UserControl
    {
        /// <summary>
        /// Copy of the edit box text taken when editing starts, so Cancel and Delete can restore
        /// it.
        /// </summary>
        string TagTextBeforeEdit = "";

        public TagItemEditControl()
        {
            InitializeComponent();
        }

        private void TagEditBtn_Click(object sender, RoutedEventArgs e)
        {
            this.SpOperation.Visibility = Visibility.Visible;
            this.TagContentTB.Visibility = Visibility.Visible;
            this.TagContentTBK.Visibility = Visibility.Collapsed;
            this.TagEditBtn.Visibility = Visibility.Collapsed;
            TagTextBeforeEdit = this.TagContentTB.Text;
            this.TagContentTB.Focus();
            // Puts the caret at the end of the text: 3 for "abc", and 0 when the text is empty.
            this.TagContentTB.CaretIndex = this.TagContentTB.Text.Length - 1 >= 0 ? this.TagContentTB.Text.Length : 0;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.SpOperation.Visibility = Visibility.Collapsed;
            this.TagContentTB.Visibility = Visibility.Collapsed;
            this.TagContentTBK.Visibility = Visibility.Visible;
            this.TagEditBtn.Visibility = Visibility.Visible;
            // Both the display and the edit box get the saved copy, so a later edit starts from
            // the restored text.
            this.TagContentTBK.Text = TagTextBeforeEdit;
            this.TagContentTB.Text = TagTextBeforeEdit;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {

            SetSavedStatus();
        }

        void SetSavedStatus()
        {
            this.SpOperation.Visibility = Visibility.Collapsed;
            this.TagContentTB.Visibility = Visibility.Collapsed;
            this.TagContentTBK.Visibility = Visibility.Visible;
            this.TagEditBtn.Visibility = Visibility.Visible;
        }

        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The modifier test is an exact match, so Ctrl+Shift+V is not blocked. The length test
        /// uses the text before this key takes effect, so at 150 characters a key still goes
        /// through, and at 151 it is marked handled.
        /// </summary>
        private void TagContentTB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.V)
            {
                e.Handled = true;
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.X)
            {
                e.Handled = true;
            }

            // Backspace returns before the length check, so text over the limit can still be
            // shortened.
            if(e.Key == Key.Back)
            {
                return;
            }
            var text = ((TextBox)e.OriginalSource).Text;
            if(string.IsNullOrEmpty(text))
            {
                return;
            }
            if(text.Length > 150)
            {
                Logger.Instance.Info("TagItemEditControl", "TagContentTB_PreviewKeyDown", "be supposed to stop when text length is " + text.Length);
                e.Handled = true;
                
            }
        }

        /// <summary>
        /// Order matters: it checks Cancel, Save, Play and Delete in turn, and if none has focus it
        /// saves. Delete first restores the pre-edit text, then runs its command.
        /// </summary>
        private void TagContentTB_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(CancelBtn.IsKeyboardFocused)
            {
                CancelBtn_Click(sender, e);
                return;
            }
            if (SaveBtn.IsKeyboardFocused)
            {
                SaveBtn_Click(sender, e);
                SaveBtn.Command?.Execute(this.DataContext);
                return;
            }
            if (PlayBtn.IsKeyboardFocused)
            {
                PlayBtn_Click(sender, e);
                PlayBtn.Command?.Execute(this.DataContext);
                return;
            }
            if (TagDelBtn.IsKeyboardFocused)
            {
                CancelBtn_Click(sender, e);
                TagDelBtn.Command?.Execute(this.DataContext);
                return;
            }
            SaveBtn_Click(sender, e);
            SaveBtn.Command?.Execute(this.DataContext);
        }



        /// <summary>
        /// Capturing the mouse on the edit button enters edit mode, just as a click does.
        /// </summary>
        private void TagEditBtn_GotMouseCapture(object sender, MouseEventArgs e)
        {
            TagEditBtn_Click(sender, e);
        }

        private void TagContentTB_LostFocus(object sender, RoutedEventArgs e)
        {
            SaveBtn_Click(sender, e);
            SaveBtn.Command?.Execute(this.DataContext);
        }

        private void TagContentTB_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var currentTB = (TextBox)e.OriginalSource;
            if (currentTB == null)
            {
                return;
            }
            var text = currentTB.Text;
            // Text over 150 characters is cut to its first 149, so 151 becomes 149, and the caret
            // moves to the end.
            if (text.Length > 150 && currentTB != null)
            {
                currentTB.Text = text.Substring(0, 149);
                currentTB.CaretIndex = currentTB.Text.Length - 1 >= 0 ? currentTB.Text.Length : 0;
            }
        }


    }
}
