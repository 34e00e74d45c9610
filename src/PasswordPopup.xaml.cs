/*
 * A popup that asks for the password of the last signed-in user again before it runs an action the
 * caller passes in. Login_Tapped looks in login.UserRows for rows whose name matches
 * App.mp.m_szLastUser, ignoring case, and checkPassword tests the typed text against each such
 * row's stored value. On a match, the callback gets the comments string given to the constructor,
 * and every popup is closed. Back closes the popups without calling the callback.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Login_Tapped ignores the bool that this returns.
        /// </summary>
        System.Func<string, bool> m_HandleOutput;

        string m_szComments = "";

		public PasswordPopup(System.Func<string, bool> HandleOutput, string szComments)
		{
			InitializeComponent();
			m_HandleOutput = HandleOutput;
			m_szComments = szComments;
			BrandPage();
		}

		async void Back_Tapped(object sender, System.EventArgs e)
		{
			await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
		}

		void Login_Tapped(object sender, System.EventArgs e)
		{
			// The loop does not stop at a match, so every matching row calls the callback again.
			foreach (User u in login.UserRows)
			{
				if (u.Name.ToLower() == App.mp.m_szLastUser.ToLower() && checkPassword(tbPassword.Text, u.Password.ToString()))
				{
					this.m_HandleOutput(m_szComments);
					Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
				}
			}
		}

		public void BrandPage()
        {
            this.btnBack.BackgroundColor = Xamarin.Forms.Color.White;
            this.btnLogin.BackgroundColor = Xamarin.Forms.Color.White;
        }

		bool checkPassword(string txtPassword, string dbPassword)
		{
			// A null entry is treated as an empty string.
			if (txtPassword != null)
			{
				txtPassword = txtPassword.Trim();
			}
			else
			{
				txtPassword = "";
			}

			string szDecrypted = App.mp.Decrypt(dbPassword);

			// A direct match needs more than 8 characters, no more than the decrypted length, and
			// equality once trailing NUL characters are removed from the decrypted value.
			if (txtPassword.Length > 8 && txtPassword.Length <= szDecrypted.Length && txtPassword == szDecrypted.TrimEnd('\0'))
			{
				return true;
			}
			else
			{
				// Otherwise each character code is multiplied by its 1-based position and summed,
				// and the decimal result is compared with the raw stored value: "AB" gives 65×1 +
				// 66×2 = 197.
				int iHashPassword = 0;
				for (int i = 0; i < txtPassword.Length; i++)
				{
					char chr = txtPassword[i];
					iHashPassword += chr * (i + 1);
				}

                if(iHashPassword.ToString() == dbPassword)
                {
					return true;
                }
				else
				{
					// The label is set on every failed check, including for rows that are checked
					// later.
					lblInformation.Text = "Password Incorrect";
					return false;
				}
			}
		}

		/// <summary>
		/// This and the overrides below only call the base implementation.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		protected override void OnAppearingAnimationBegin()
		{
			base.OnAppearingAnimationBegin();
		}

		protected override void OnAppearingAnimationEnd()
		{
			base.OnAppearingAnimationEnd();
		}

		protected override void OnDisappearingAnimationBegin()
		{
			base.OnDisappearingAnimationBegin();
		}

		protected override void OnDisappearingAnimationEnd()
		{
			base.OnDisappearingAnimationEnd();
		}

		protected override Task OnAppearingAnimationBeginAsync()
		{
			return base.OnAppearingAnimationBeginAsync();
		}


		protected override Task OnAppearingAnimationEndAsync()
		{
			return base.OnAppearingAnimationEndAsync();
		}

		protected override Task OnDisappearingAnimationBeginAsync()
		{
			return base.OnDisappearingAnimationBeginAsync();
		}

		protected override Task OnDisappearingAnimationEndAsync()
		{
			return base.OnDisappearingAnimationEndAsync();
		}

		protected override bool OnBackButtonPressed()
		{
			return base.OnBackButtonPressed();
		}

		protected override bool OnBackgroundClicked()
		{
			return base.OnBackgroundClicked();
		}
	}
}
