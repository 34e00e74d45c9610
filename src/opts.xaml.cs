/*
 * Holds a note flag and two text values in public fields, with no validation or change
 * notification.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using HomeCareLogger;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class opts
    {
        public bool note = false;
        public string notes = "";
        public string m_szEval = "";
    }
}
