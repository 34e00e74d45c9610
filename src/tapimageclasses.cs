/*
 * Three Image subclasses that each push a pickersearch page when tapped. Each one passes a
 * different static list from rotaspread: m_cbEmployees, m_cbClients or m_cbEmployeesC. The tap
 * handler is attached in the constructor, so each instance responds to taps from the moment it is
 * created.
 */
using Xamarin.Forms;

namespace HomeCareLogger.Views
{
    public class TapImageE: Image
    {
        public TapImageE()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The PushAsync task is not awaited, so the handler returns before the page appears
            // and any failure from the push is not observed here.
            tapGestureRecognizer.Tapped += (s, e) => {
                // The static field is read when the tap happens, not at construction, so the page
                // gets whatever the list holds at that moment.
                this.Navigation.PushAsync(new pickersearch(rotaspread.m_cbEmployees));
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }

    public class TapImageC: Image
    {
        public TapImageC()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => {
                this.Navigation.PushAsync(new pickersearch(rotaspread.m_cbClients));
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
    public class TapImageEC : Image
    {
        public TapImageEC()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => {
                this.Navigation.PushAsync(new pickersearch(rotaspread.m_cbEmployeesC));
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
