// Stand-in for the Rg.Plugins.Popup package (not served): a popup page and the navigation
// extension that shows it above the current page. The phone host draws the popup stack on top.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
        public Enums.MoveAnimationOptions PositionIn { get; set; }
        public Enums.MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.ScaleAnimation Animation { get; set; }

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual bool OnBackgroundClicked() => true;
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;

    public static class NavigationExtension
    {
        /// <summary>The open popups, bottom first; the host shows the last one above the page.</summary>
        public static readonly List<PopupPage> PopupStack = new List<PopupPage>();

        /// <summary>Raised after the popup stack changes, so the host can redraw.</summary>
        public static event Action PopupStackChanged;

        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current;
            PopupStack.Add(page);
            PopupStackChanged?.Invoke();
            return Task.CompletedTask;
        }

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true)
        {
            if (PopupStack.Count > 0)
            {
                PopupStack.Clear();
                PopupStackChanged?.Invoke();
            }
            return Task.CompletedTask;
        }
    }
}
