
/*
 * Image that, when tapped, pushes a pickersearch page built from setdates.m_cbEmployees.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TapImageED : Image
    {
        public TapImageED()
        {
            TapGestureRecognizer tab = new TapGestureRecognizer();
            tab.Tapped += (s, e) =>
            {
                // setdates.m_cbEmployees is read on each tap, not when the image is constructed.
                Navigation.PushAsync(new pickersearch(setdates.m_cbEmployees));
            };
            GestureRecognizers.Add(tab);
        }
    }
}
