/*
 * A Xamarin.Forms Button subclass that carries four public string fields alongside normal button
 * behaviour.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HomeCareLogger.Models;
using HomeCareLogger.ViewModels;
using Plugin.Permissions;

namespace HomeCareLogger.Views
{
    internal class TaskButton:Button
    {
        /// <summary>
        /// Each field starts as an empty string, not null.
        /// </summary>
        public string careTaskId = "";
        public string reviewId = "";
        public string check = "";
        public string alarmId = "";
    }
}
