/*
 * Lets the user enter a customer ID, posts it to a registration web service and applies the
 * returned settings across the app. Both pressing Enter in the text box and tapping Save call
 * CallServerFunctionRetry, which shows a wait popup while the request runs. It extracts the text
 * between the first two ";;;" markers of the response, removes the popups, then hands off to
 * HandleReturn or HandleFail. HandleReturn passes fields of the first returned row to
 * ForceSettings, which stores them in App.mp and in Application.Current.Properties, rebrands the
 * open pages and then resets the main page.
 */
using System;
using System.IO;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class import : ContentPage
    {
        /// <summary>
        /// Hides the navigation bar and back button. Only the Enter path disables the text box
        /// before sending; HandleFail re-enables it.
        /// </summary>
        public import()
        {
            InitializeComponent();

            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            tbID.Completed += (sender, e) =>
            {
                App.mp.CreateUniqueIdentifier();
                tbID.IsEnabled = false;
                string szCode = "";

                // A null entry is sent as an empty code, giving a body of "ID=".
                if (tbID.Text != null)
                {
                    szCode = tbID.Text.Trim();
                }
                CallServerFunctionRetry(this, szCode);

            };
        }

        /// <summary>
        /// Reads the name and colour from App.mp. It runs in the constructor and again from
        /// ForceSettings, so the buttons pick up a newly imported colour.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        private void Save_Tapped(object sender, EventArgs e)
        {
            App.mp.CreateUniqueIdentifier();
            string szCode = "";

            if (tbID.Text != null)
            {
                szCode = tbID.Text.Trim();
            }
            CallServerFunctionRetry(this, szCode);
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// The alert is not awaited, and the return value is always true. Re-enabling the text box
        /// allows another ID to be tried after a failure.
        /// </summary>
        public bool HandleFail()
        {
            DisplayAlert("Communications Problem", "Customer server not found", "Close");
            tbID.IsEnabled = true;
            return (true);
        }

        /// <summary>
        /// szIn is the payload with its closing ";;;" stripped, so the terminator is put back
        /// before parsing. An empty payload shows "not recognised", and null shows no alert at all.
        /// The row must have at least 23 fields, because column 22 is read. App.SetMainPage runs on
        /// every call.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (!(szIn is null))
            {
                string[][] ReturnedRows = App.mp.getReturnedRows(szIn + ";;;");
                if (ReturnedRows.Length != 0 && szIn != "")
                {
                    ForceSettings(ReturnedRows[0][0], ReturnedRows[0][1], ReturnedRows[0][2], ReturnedRows[0][3], ReturnedRows[0][4], ReturnedRows[0][5], ReturnedRows[0][6], ReturnedRows[0][22]);
                    DisplayAlert("Customer ID", "Customer settings imported successfully", "Close");
                }
                else
                {
                    DisplayAlert("Customer ID", "This customer ID is not recognised", "Close");
                }
            }

            App.SetMainPage();

            return (true);
        }

        /// <summary>
        /// Each value goes both into App.mp and, as a string, into Application.Current.Properties.
        /// Project and timeout are parsed with App.mp.Int32Parse but stored in their raw text form.
        /// </summary>
        public void ForceSettings(string szIP, string szProject, string szTimeout, string szMethod, string szName, string szColour, string szImage, string szTextColour)
        {
            App.mp.m_szServer = szIP;
            App.mp.m_nProject = App.mp.Int32Parse(szProject);
            App.mp.m_nTimeOut = App.mp.Int32Parse(szTimeout);

            Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
            Application.Current.Properties["Project"] = szProject;
            Application.Current.Properties["TimeOut"] = szTimeout;

            // Method text maps as "Both" to 2, "QR Code" to 1 and "Geolocation" to 0. Any other
            // text leaves the previous method unchanged.
            if (szMethod == "Both")
            {
                App.mp.m_nMethod = 2;
                Application.Current.Properties["Method"] = "2";
            }

            if (szMethod == "QR Code")
            {
                App.mp.m_nMethod = 1;
                Application.Current.Properties["Method"] = "1";
            }

            if (szMethod == "Geolocation")
            {
                App.mp.m_nMethod = 0;
                Application.Current.Properties["Method"] = "0";
            }


            // An empty name, colour or text colour is replaced with a fixed default. The image
            // value is stored as given, even when empty.
            if (szName == "")
            {
                szName = "sytaVan Ltd";
            }

            App.mp.m_szName = szName;
            Application.Current.Properties["Name"] = szName;


            if (szColour == "")
            {
                szColour = "#99D9EA";
            }

            App.mp.m_szColour = szColour;
            Application.Current.Properties["Colour"] = szColour;

            if (szTextColour == "")
            {
                szTextColour = "#000000";
            }

            App.mp.m_szTextColour = szTextColour;
            Application.Current.Properties["TextColour"] = szTextColour;


            App.mp.m_szImage = szImage;
            Application.Current.Properties["Image"] = szImage;

            // Relies on the static home.ip and AboutPage.ap instances already existing. This page
            // is rebranded last, using the same App.mp values.
            home.ip.BrandPage();
            AboutPage.ap.BrandPage();
            BrandPage();

            ((TabbedPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the outcome is reported only through
        /// HandleReturn or HandleFail. A null pg skips showing and removing the popups.
        /// </summary>
        public async void CallServerFunctionRetry(Page pg, string szCode)
        {
            WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;

            if (pg != null)
            {
                await pg.Navigation.PushPopupAsync(new WaitPopup(), true);
            }

            try
            {
                string szURL = "http://ftp1.sytavan.example/RegistrationService/Customer.asmx/GetTabletSetupEx?ID=" + szCode;
                // Splits the URL at '?': the part before becomes the POST target and the part
                // after becomes the form body. For example, code "ABC" gives the body "ID=ABC"
                // sent to ".../GetTabletSetupEx". The code is appended without encoding.
                int b = szURL.IndexOf('?');

                string szBASEURL = szURL;
                string szPARAM = "";
                if (b != -1)
                {
                    szBASEURL = szURL.Substring(0, b);
                    szPARAM = szURL.Substring(b + 1, (szURL.Length - b) - 1);
                }

                WebRequest request = WebRequest.Create(szBASEURL);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";

                //pass parameters
                byte[] bytes = App.mp.StringToAscii(szPARAM);
                Stream os = null;

                // A WebException while opening or writing the request stream ends the call as a
                // communications failure. The finally block disposes the stream on both the
                // success and the failure path.
                try
                {
                    os = await request.GetRequestStreamAsync();
                    if (bytes.Length > 0)
                    {
                        os.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (WebException)
                {
                    if (pg != null)
                    {
                        await pg.Navigation.PopAllPopupAsync(true);
                    }

                    HandleFail();
                    return;
                }
                finally
                {
                    if (os != null)
                    {
                        os.Dispose();
                    }
                }

                // Failures from here on, including a failed response, fall through to the outer
                // catch.
                response = await request.GetResponseAsync();
                dataStream = response.GetResponseStream();
                reader = new StreamReader(dataStream);

                string szResponseFromServer = reader.ReadToEnd();
                string szInput = "";

                // The payload lies between the first and second ";;;" markers. For example,
                // "x;;;P;;;y" gives a at 1 and c at 7, so szInput is Substring(4, 3), which is
                // "P".
                int a = szResponseFromServer.IndexOf(";;;" , 0);
                if (a != -1)
                {
                    int c = szResponseFromServer.IndexOf(";;;", a + 3);
                    if (c != -1)
                    {
                        szInput = szResponseFromServer.Substring(a + 3, (c - a)-3);
                    }
                    else
                    {
                        // With only one marker, szInput is still empty, so HandleReturn shows the
                        // "not recognised" alert rather than a failure.
                        if (pg != null)
                        {
                            await pg.Navigation.PopAllPopupAsync(true);
                        }

                        HandleReturn(szInput);

                        if (dataStream != null)
                        {
                            dataStream.Dispose();
                        }

                        if (reader != null)
                        {
                            reader.Dispose();
                        }

                        if (response != null)
                        {
                            response.Dispose();
                        }

                        return;
                    }
                }
                else
                {
                    // A response with no marker at all is treated the same as an unreachable
                    // server.
                    if (dataStream != null)
                    {
                        dataStream.Dispose();
                    }

                    if (reader != null)
                    {
                        reader.Dispose();
                    }

                    if (response != null)
                    {
                        response.Dispose();
                    }

                    if (pg != null)
                    {
                        await pg.Navigation.PopAllPopupAsync(true);
                    }

                    HandleFail();
                    return;
                }

                // The popups are removed before the result is handled, so the result alerts appear
                // over the page itself. The reader and response are disposed only afterwards.
                if (pg != null)
                {
                    await pg.Navigation.PopAllPopupAsync(true);
                }

                HandleReturn(szInput);

                if (dataStream != null)
                {
                    dataStream.Dispose();
                }

                if (reader != null)
                {
                    reader.Dispose();
                }

                if (response != null)
                {
                    response.Dispose();
                }

                return;

            }
            catch (Exception)
            {
                // Any other exception disposes whatever was opened, removes the popups and reports
                // a communications failure.
                if (dataStream != null)
                {
                    dataStream.Dispose();
                }

                if (reader != null)
                {
                    reader.Dispose();
                }

                if (response != null)
                {
                    response.Dispose();
                }

                if (pg != null)
                {
                    await pg.Navigation.PopAllPopupAsync(true);
                }

                HandleFail();
                return;
            }



        }
    }
}
