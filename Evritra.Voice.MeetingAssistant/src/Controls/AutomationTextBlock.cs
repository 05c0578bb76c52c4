using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// AutomationTextBlock is an abstraction of tranditional TextBlock control.
    /// It provides some interface to ensure automation for text block element.
    /// Will be used in cases where automation works need to access text block element.
    /// </summary>
    public class AutomationTextBlock : TextBlock
    {
        public AutomationTextBlock() : base()
        {
            // TextBlock is not focusable by default; enabling it lets keyboard focus and
            // automation tools land on the text.
            this.Focusable = true;
        }
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AutomationTextBlockAutomationPeer(this);
        }
        public class AutomationTextBlockAutomationPeer : TextBlockAutomationPeer
        {
            public AutomationTextBlockAutomationPeer(AutomationTextBlock owner) : base(owner)
            {
            }
            protected override string GetClassNameCore()
            {
                return "AutomationTextBlock";
            }
            /// <summary>
            /// The automation name is the displayed text, so automation reads whatever Text
            /// currently holds.
            /// </summary>
            protected override string GetNameCore()
            {
                return ((AutomationTextBlock)Owner).Text;
            }
            protected override AutomationControlType GetAutomationControlTypeCore()
            {
                return AutomationControlType.Text;
            }
            /// <summary>
            /// Null means no child peers, so inline content is never exposed as separate automation
            /// elements.
            /// </summary>
            protected override List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }
            /// <summary>
            /// Listing the element in the control view lets automation find it by name and the Text
            /// control type.
            /// </summary>
            protected override bool IsControlElementCore()
            {
                return true;
            }
        }
    }
}
