/*
 * Makes a TextBlock reachable by keyboard focus and UI Automation. OnCreateAutomationPeer supplies
 * a custom peer, so screen readers see the block as a single Text control element named after its
 * current text.
 */
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace BraveVel.Views.Controls
{
    public class AutomationTextBlock : TextBlock
    {
        public AutomationTextBlock()
        {
            Focusable = true;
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
                return nameof(AutomationTextBlock);
            }

            protected override string GetNameCore()
            {
                return ((AutomationTextBlock) Owner).Text;
            }

            protected override AutomationControlType GetAutomationControlTypeCore()
            {
                return AutomationControlType.Text;
            }

            /// <summary>
            /// Returning null reports no child peers, so inline content inside the text is not
            /// exposed as separate automation elements.
            /// </summary>
            protected override List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }
        }
    }
}
