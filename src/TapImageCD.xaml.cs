/*
 * Image that pushes a pickersearch page for setdates.m_cbClients when tapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    public class TapImageCD :Image
    {
       
        public TapImageCD()
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new pickersearch(setdates.m_cbClients));
            };
            // The Tapped handler fires only once the recognizer is registered here.
            GestureRecognizers.Add(tap);
        }
    }
}
