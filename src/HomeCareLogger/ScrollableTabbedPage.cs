/*
 * Subclasses the Xamarin.Forms TabbedPage without adding any members or behavior of its own.
 */
using Xamarin.Forms;

namespace HomeCareLogger
{
    public class ScrollableTabbedPage : TabbedPage { }
}
