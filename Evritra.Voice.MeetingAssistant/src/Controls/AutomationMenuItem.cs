using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// AutomationMenuItem is an abstraction of tranditional MenuItem. This wrapper has the purpose of binding a MenuItem with corresponding automation element, for the sake of clickit automation
    /// </summary>
    public class AutomationMenuItem : MenuItem
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AutomationMenuItemAutomationPeer(this);
        }
        /// <summary>
        /// Wraps MenuItem's peer so UI Automation reports the class name "AutomationMenuItem"
        /// instead of the stock menu item class.
        /// </summary>
        public class AutomationMenuItemAutomationPeer : MenuItemAutomationPeer
        {
            public AutomationMenuItemAutomationPeer(AutomationMenuItem item) : base(item)
            {
            }

            protected override string GetClassNameCore()
            {
                return "AutomationMenuItem";
            }

            /// <summary>
            /// Returning false keeps these items out of the automation control view; they appear
            /// only in the raw view.
            /// </summary>
            protected override bool IsControlElementCore()
            {
                return false;
            }
        }
    }
}
