using Xamarin.Forms;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// A modal page that shows the view it is given. T is the kind of result its owner expects.
    /// </summary>
    public class Popup<T> : ContentPage
    {
        public Popup(View content)
        {
            Content = content;
        }
    }

    /// <summary>
    /// A button that closes the popup it belongs to.
    /// </summary>
    public class CloseButton : Button
    {
        public Page owner;

        public CloseButton()
        {
            Clicked += async (s, e) =>
            {
                INavigation nav = Application.Current.MainPage.Navigation;
                if (owner != null && nav.ModalStack.Count > 0 && nav.ModalStack[nav.ModalStack.Count - 1] == owner)
                    await nav.PopModalAsync();
            };
        }
    }
}
