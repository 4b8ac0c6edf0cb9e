/*
 * A view cell that recalculates its size each time it is tapped.
 */
using Xamarin.Forms;

namespace ProjectHoursApp.UIComponents
{
    public class ExpandableViewCell : ViewCell
    {
        protected override void OnTapped()
        {
            base.OnTapped();
            ForceUpdateSize();
        }
    }
}
