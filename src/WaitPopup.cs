using Xamarin.Forms;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// The "please wait" overlay shown while a server call runs. It is pushed with PushPopupAsync
    /// and closed only by PopAllPopupAsync.
    /// </summary>
    public class WaitPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public WaitPopup()
        {
            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(20),
                Children =
                {
                    new ActivityIndicator { IsRunning = true, Color = Color.Gray },
                    new Label { Text = "Please wait...", TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center }
                }
            };
        }
    }
}
