/*
 * Defines a Xamarin.Forms label that carries one record's values (date, times, job function,
 * service user, pay rate, colour) as plain auto-properties, not bindable ones, so setting them
 * leaves the displayed text unchanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    class TapLabel : Xamarin.Forms.Label
    {
        public int ID { get; set; }
        public string Date { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string JobFunction { get; set; }
        public string ServiceUser { get; set; }
        public string SUID { get; set; }
        public string LockCall { get; set; }
        public string PayRate { get; set; }
        /// <summary>
        /// Stored separately from the inherited TextColor and BackgroundColor, so assigning it does
        /// not change how the label looks.
        /// </summary>
        public Color Colour { get; set; }
        public TapLabel()
        {

        }
}
}
