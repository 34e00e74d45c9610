/*
 * Plain data holder pairing an integer ID with a description string; it has no behavior of its
 * own.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using HomeCareLogger.Models;
using HomeCareLogger.Views;
using HomeCareLogger.ViewModels;
using Xamarin.Forms.Internals;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    class LifeStoryDisplay
    {
        public int ID { get; set; }
        public string Description { get; set; }
    }
}
