using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// Page for the allowing a carer to add comments to the call
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class carecomments : ContentPage
    {
        /// <summary>
        /// The CareNotes this page is for, if in a visit
        /// </summary>
        private carenotes m_cn;

        /// <summary>
        /// The opts this page is for, if in a visit, contains the sign out notes
        /// </summary>
        private opts m_opt;

        /// <summary>
        /// Initialize the page for adding a visit comment
        /// </summary>
        /// <param name="cn">The carenotes to get the comments for</param>
        public carecomments(carenotes cn)
        {
            this.InitializeComponent();

            m_cn = cn;
            m_opt = null;
            BrandPage();
            // Hiding the navigation bar leaves Save and Cancel as the page's on-screen ways to
            // leave it.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Initialize the page for adding a sign of comment
        /// </summary>
        /// <param name="opt">The opts to get the notes for</param>
        public carecomments(opts opt)
        {
            this.InitializeComponent();

            m_cn = null;
            m_opt = opt;
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Apply styling to the page
        /// </summary>
        public void BrandPage()
        {
            // Change the Header Title
            lblCompany.Text = App.mp.m_szName;

            // Change the Colour for the Buttons
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            // FromHex needs App.mp.m_szColour to hold a hex colour string, such as "#99D9EA" or
            // "99D9EA".
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /// <summary>
        /// Save the changes made on the page
        /// </summary>
        /// <param name="sender">The object that called the function</param>
        /// <param name="e">Information about the event</param>
        void Save_Tapped(object sender, EventArgs e)
        {
            // Exactly one of m_cn and m_opt is set by the constructors, so a null m_cn means the
            // page was opened for sign-out notes.
            if (m_cn == null)
            {
                m_opt.notes = tbComment.Text;
            }
            else
            {
                // In visit mode the text goes through SaveComments; in sign-out mode it is only
                // stored on m_opt.notes, so the caller must persist the opts itself.
                m_cn.SaveComments(tbComment.Text);
            }
            // The page is popped without awaiting, so the handler returns before the navigation
            // finishes.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Go back to the previous page and discard changes
        /// </summary>
        /// <param name="sender">The object that called the function</param>
        /// <param name="e">Information about the event</param>
        void Cancel_Tapped(object sender, EventArgs e)
        {
            // Nothing is written back, so any text typed in tbComment is discarded.
            Navigation.PopAsync();
        }
    }
}
