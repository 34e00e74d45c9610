/*
 * A list cell that exposes three string bindable properties, Name, Category and ImageFilename, so
 * a cell template or binding can target them. Each CLR property only forwards to SetValue and
 * GetValue, which is what lets bindings and change notification reach the stored value. All three
 * default to the empty string.
 */
using HomeCareLogger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public class FastCell : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// The name given to Create matches the CLR property below; change notifications for this
        /// property report that name.
        /// </summary>
        public static readonly BindableProperty NameProperty =
            BindableProperty.Create("Name", typeof(string),
                typeof(FastCell), "");

        public string Name
        {
            set { SetValue(NameProperty, value); }
            get { return (string)GetValue(NameProperty); }
        }
        public static readonly BindableProperty CategoryProperty =
            BindableProperty.Create("Category", typeof(string), typeof(FastCell), "");

        public string Category
        {
            set { SetValue(CategoryProperty, value); }
            get { return (string)GetValue(CategoryProperty); }
        }
        public static readonly BindableProperty ImageFilenameProperty =
            BindableProperty.Create("ImageFilename", typeof(string), typeof(FastCell), "");

        public string ImageFilename
        {
            set { SetValue(ImageFilenameProperty, value); }
            get { return (string)GetValue(ImageFilenameProperty); }
        }
    }
}
