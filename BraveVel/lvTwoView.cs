/*
 * Custom ListView view whose control and item styles are found by keys scoped to the view's
 * runtime type.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraveVel
{
    public class lvTwoView : ViewBase
    {
        protected override object DefaultStyleKey
        {
            get { return new ComponentResourceKey(this.GetType(), "EffectListView"); }
        }

        protected override object ItemContainerDefaultStyleKey
        {
            get { return new ComponentResourceKey(this.GetType(), "EffectListViewItem"); }
        }
    }
}
