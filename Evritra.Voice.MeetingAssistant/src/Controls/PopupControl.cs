/*
 * Closes the popup about two seconds after each opening: a background task sleeps 2000 ms, then
 * sets IsOpen to false on the UI thread through the Dispatcher.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public class PopupControl : Popup
    {
        protected override void OnOpened(EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(2000);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.IsOpen = false;
                }));
            });
            base.OnOpened(e);
        }
    }
}
