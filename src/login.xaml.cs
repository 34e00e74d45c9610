/*
 * Runs a login page that checks a typed user name and password against user records fetched from a
 * server, then opens the main page. Pressing login, finishing the password entry, or choosing
 * off-line login each start the same chain: a "GetVersion" call whose reply goes to HandleVer.
 * HandleVer then issues a "Users" call whose reply goes to HandleReturn, which parses the XML
 * through GetData and looks for a matching user. Name, password and login button are disabled
 * during the chain and re-enabled by HandleFail or by a failed match. State is shared through
 * App.mp, App.szAreaRows (reset before each attempt), the static UserRows, and the persisted
 * Application.Current.Properties keys "User", "Ver" and "Areas".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.XPath;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using PCLCrypto;
using Firebase.Iid;
using System.Linq;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class login : ContentPage
    {
        /// <summary>
        /// bOffline is stored before anything else because every server call made from this page
        /// passes m_bOffline along.
        /// </summary>
        public login(bool bOffline)
        {
            m_bOffline = bOffline;
            InitializeComponent();
            BrandPage();
            // Hides the navigation bar and back button, so the page's own btnBack (Back_Tapped) is
            // the way back.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Restores the last user name saved under "User" by HandleReturn after a successful
            // login, so the name box is prefilled on the next visit.
            if (Application.Current.Properties.ContainsKey("User"))
            {
                App.mp.m_szLastUser = Application.Current.Properties["User"] as string;
            }

            tbName.Text = App.mp.m_szLastUser;

            // Finishing the password entry runs the same steps as Login_Tapped: it clears the area
            // list, starts the version request and locks the inputs until a reply or failure
            // arrives.
            tbPassword.Completed += (sender, e) =>
            {
                App.szAreaRows = new List<string>();
                App.mp.CallServerFunctionRetryOff(this, "GetVersion", false, HandleVer, HandleFail, true, "Version", m_bOffline);
                tbName.IsEnabled = false;
                tbPassword.IsEnabled = false;
                btnLogin.IsEnabled = false;

            };
        }

        /// <summary>
        /// Static user table rebuilt by GetData on every users reply; HandleReturn searches it for
        /// the typed name. Being static, the last loaded set stays visible to any code that reads
        /// login.UserRows.
        /// </summary>
        public static User[] UserRows;

        /// <summary>
        /// Applies the name and hex colour held on App.mp to the title label and the back and login
        /// buttons; the offline button is always light grey.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLoginOffline.BackgroundColor = Color.LightGray;         
        }


        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Accepts a password by either of two rules. Input is trimmed first, and null counts as
        /// "". First rule: dbPassword is decrypted through App.mp.Decrypt, and the input must be
        /// longer than 8 characters, no longer than the decrypted text, and equal to it once
        /// trailing NUL characters are stripped. For example, "abcdefghi" matches a decrypted
        /// "abcdefghi\0\0". Inputs of 8 characters or fewer can never pass this rule.
        /// </summary>
        private bool checkPassword(string txtPassword, string dbPassword)
        {
            if (txtPassword != null)
            {
                txtPassword = txtPassword.Trim();
            }
            else
            {
                txtPassword = "";
            }
            string szDB = App.mp.Decrypt(dbPassword);
            if ((txtPassword.Length > 8) && (txtPassword.Length <= szDB.Length) && (txtPassword == szDB.TrimEnd('\0')))
            {
                return true;
            }
            // Second rule: each character code is multiplied by its 1-based position and the
            // products are summed. The sum's decimal text is compared with the raw stored value.
            // For "ab" this gives 97*1 + 98*2 = 293, so it passes when dbPassword is "293". The
            // sum is unchecked Int32 arithmetic, so very long input wraps around.
            Int32 nOldPwd = 0;
            for (int j = 0; j < txtPassword.Length; j++)
            {
                Char c = txtPassword[j];
                nOldPwd += (c * (j + 1));
            }
            if (nOldPwd.ToString() == dbPassword)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On iOS the tab icon is "tab_feed.png"; Device.OnPlatform gives null for Android and
        /// Windows Phone. The offline flag is handed to the main page.
        /// </summary>
        public void SetMainPage()
        {
            Navigation.PushAsync(new main(m_bOffline) { Title = "Main", Icon = (FileImageSource)Device.OnPlatform("tab_feed.png", null, null) });
        }

        /// <summary>
        /// True when the page was created off-line or after the user confirms off-line login; it is
        /// passed to each server call and to the main page.
        /// </summary>
        private bool m_bOffline;

        /// <summary>
        /// Clears App.szAreaRows so GetData can refill it from this attempt's permissions, then
        /// starts the version request. The controls stay disabled until HandleFail or a failed
        /// HandleReturn re-enables them.
        /// </summary>
        private void Login_Tapped(object sender, EventArgs e)
        {
            App.szAreaRows = new List<string>();
            App.mp.CallServerFunctionRetryOff(this, "GetVersion", false, HandleVer, HandleFail, true, "Version", m_bOffline);
            tbName.IsEnabled = false;
            tbPassword.IsEnabled = false;
            btnLogin.IsEnabled = false;
        }

        /// <summary>
        /// Asks for confirmation first. Only the "Cancel" choice stops here; any other result
        /// switches the page into off-line mode for the rest of its life and then follows the same
        /// steps as Login_Tapped.
        /// </summary>
        private async void LoginOffline_Tapped(object sender, EventArgs e)
        {
            string action = await App.Current.MainPage.DisplayActionSheet("Off-line mode is limited. Use latest synchronised data?",
                                             "Cancel", "OK");
            switch (action)
            {
                case "Cancel":
                    return;
                default:
                    break;
            }

            m_bOffline = true;
            App.szAreaRows = new List<string>();
            App.mp.CallServerFunctionRetryOff(this, "GetVersion", false, HandleVer, HandleFail, true, "Version", m_bOffline);
            tbName.IsEnabled = false;
            tbPassword.IsEnabled = false;
            btnLogin.IsEnabled = false;
        }

        /// <summary>
        /// Parses a reply made of values separated by ";;;" markers. The text between the first and
        /// second markers becomes the service version, which is also persisted under "Ver". The
        /// text between the second and third markers becomes App.m_szCustomer. For example,
        /// "x;;;12;;;C;;;" gives version "12" and customer "C". If the first two markers are
        /// missing, no user request is made. It always returns true.
        /// </summary>
        public bool HandleVer(string szIn)
        {
            if (szIn != null)
            {
                int nStart = szIn.IndexOf(";;;");
                if (nStart >= 0)
                {
                    int nEnd = szIn.IndexOf(";;;", nStart + 3);
                    if (nEnd >= 0)
                    {
                        string szData = szIn.Substring(nStart + 3, nEnd - nStart - 3);
                        App.m_szServiceVer = szData;
                        Application.Current.Properties["Ver"] = App.m_szServiceVer;
                        // Requests the users matching the typed name, trimmed, lower-cased and
                        // passed through App.Encrypt. The reply goes to HandleReturn. This call is
                        // issued before the customer value is parsed from the same reply.
                        App.mp.CallServerFunctionRetryOff(this, "W8NFCUsersByName?szName=" + App.Encrypt(tbName.Text.Trim().ToLower()), false, HandleReturn, HandleFail, true, "Users", m_bOffline);

                        int nBegin = szIn.IndexOf(";;;", nEnd + 3);
                        if (nBegin >= 0)
                        {
                            string szDataCust = szIn.Substring(nEnd + 3, nBegin - nEnd - 3);
                            App.m_szCustomer = szDataCust;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Used as the failure callback for both the version and users requests. It shows a "Server
        /// not found" alert and unlocks the name, password and login controls so the user can try
        /// again.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            tbName.IsEnabled = true;
            tbPassword.IsEnabled = true;
            btnLogin.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Keeps only the text up to and including "&lt;/USERS&gt;" (8 characters, hence nEnd + 8),
        /// so anything after the closing tag does not reach XDocument.Parse. A reply without that
        /// tag, or a null reply, falls through to the "not recognised" alert.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string szFormat1 = szIn;
                int nEnd = szFormat1.IndexOf("</USERS>");
                if (nEnd != -1)
                {
                    szFormat1 = szFormat1.Substring(0, nEnd + 8);
                    XDocument xd = XDocument.Parse(szFormat1);
                    GetData(xd);
                    if (UserRows != null)
                    {
                        // The first user whose trimmed, lower-cased name equals the typed name and
                        // whose password passes checkPassword wins. Its DID, name and ID are
                        // stored on App.mp, and the name is persisted under "User" for the next
                        // launch.
                        foreach (User u in UserRows)
                        {
                            if ((u.Name.Trim().ToLower() == tbName.Text.Trim().ToLower()) &&
                            (checkPassword(tbPassword.Text, u.Password.ToString())))
                            {
                                App.mp.szLogID = u.DID.ToString();
                                App.mp.m_szLastUser = u.Name.ToString();
                                App.mp.m_nLoginID = u.ID;
                                Application.Current.Properties["User"] = u.Name;
                                // The password box is cleared and the inputs stay locked while
                                // Waiter.start runs and the main page is pushed.
                                tbPassword.Text = "";
                                Waiter.start();
                                tbName.IsEnabled = false;
                                tbPassword.IsEnabled = false;
                                btnLogin.IsEnabled = false;
                                SetMainPage();
                                return true;
                            }
                        }
                    }
                }

            }

            // Reached when no user matched or the reply could not be used; the inputs are unlocked
            // for another try.
            DisplayAlert("Password Authority", "Either your username or password has not been recognised - Please check your details are correct and try again", "OK");
            tbName.IsEnabled = true;
            tbPassword.IsEnabled = true;
            btnLogin.IsEnabled = true;

            return true;
        }

        /// <summary>
        /// Returns 0 for any text Int32.Parse rejects, such as null, "12x" or a value beyond the
        /// Int32 range, so attribute values never throw here and a bad value looks the same as "0".
        /// </summary>
        private Int32 Int32Parse(string szIn)
        {
            try
            {
                return Int32.Parse(szIn);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds UserRows and App.szAreaRows from the users XML. Descendants() searches at every
        /// depth, not only direct children, so each element-name test below matches that name
        /// anywhere under its parent. The first pass counts USER elements to size the array. The
        /// second fills one User per USER element in document order. The third merges SET
        /// permissions into every user whose SETID lists that set.
        /// </summary>
        private void GetData(XDocument xd)
        {
            List<string> sortedUsers = new List<string>();
            List<string> sortedSets = new List<string>();
            List<string> sortedAreas = new List<string>();
            int nUserRows = 0;

            IEnumerable<XNode> Entries = xd.Descendants();
            // The first element returned by xd.Descendants() is the document's root element; the
            // user, set and permission elements are all searched beneath it.
            XNode x = (XNode)Entries.ElementAt(0);
            IEnumerable<XNode> Users = ((XElement)x).Descendants();

            int u, t;
            u = 0;
            foreach (XElement el in Users)
            {
                if (el.Name == "USER")
                {
                    u++;
                }
            }

            // Order and the user array are sized by the count from the pass above. The second pass
            // increments u once per USER element, so indices stay within 0..count-1.
            UserRows = new User[u];
            int[] Order = new int[u];

            u = 0;
            foreach (XElement element1 in Users)
            {
                if (element1.Name == "USER")
                {
                    User user1 = new User();
                    UserRows[u] = user1;
                    foreach (XAttribute attribute in element1.Attributes())
                    {
                        if (attribute.Name == "NAME")
                        {
                            UserRows[u].Name = attribute.Value;
                            // Inserts the name before the first entry it sorts below by CompareTo,
                            // keeping sortedUsers in ascending order. A name equal to an existing
                            // entry goes after it.
                            bool bInserted = false;

                            for (int h = 0; h < sortedUsers.Count; h++)
                            {
                                if (UserRows[u].Name.CompareTo(sortedUsers[h]) < 0)
                                {
                                    sortedUsers.Insert(h, attribute.Value);
                                    bInserted = true;
                                    break;
                                }
                            }
                            if (!bInserted)
                            {
                                sortedUsers.Add(attribute.Value);
                            }
                            nUserRows++;
                        }
                        else if (attribute.Name == "PASSWORD")
                        {
                            UserRows[u].Password = attribute.Value;
                        }
                        else if (attribute.Name == "ID")
                        {
                            // ID and DID go through Int32Parse, so missing or non-numeric values
                            // become 0. Attributes with any other name are ignored.
                            UserRows[u].ID = Int32Parse(attribute.Value);
                        }
                        else if (attribute.Name == "SETID")
                        {
                            UserRows[u].SETID = attribute.Value;
                        }
                        else if (attribute.Name == "DID")
                        {
                            UserRows[u].DID = Int32Parse(attribute.Value);
                        }
                        else if (attribute.Name == "Online")
                        {
                            UserRows[u].Online = attribute.Value;
                        }
                    }
                    u++;
                }
            }
            foreach (XElement element1 in Users)
            {
                if (element1.Name == "SET")
                {
                    foreach (XAttribute attribute in element1.Attributes())
                    {
                        if (attribute.Name == "ID")
                        {
                            string szID = attribute.Value;
                            for (int j = 0; j < UserRows.Length; j++)
                            {
                                // SETID is a comma-separated list of set IDs. Both sides are
                                // compared as integers, so " 3" matches "3", and a non-numeric
                                // entry (parsed as 0) matches a set whose ID parses to 0.
                                string[] sets = UserRows[j].SETID.Split(',');
                                for (int k = 0; k < sets.Length; k++)
                                {
                                    if (Int32Parse(sets[k]) == Int32Parse(szID))
                                    {
                                        foreach (XElement element2 in ((XElement)element1).Descendants())
                                        {
                                            if (element2.Name == "AREA")
                                            {
                                                foreach (XElement element3 in element2.Descendants())
                                                {
                                                    if (element3.Name == "PERMISSION")
                                                    {
                                                        string szNAME = "";
                                                        string szVALUE = "";
                                                        foreach (XAttribute attribute1 in element3.Attributes())
                                                        {
                                                            if (attribute1.Name == "NAME")
                                                            {
                                                                szNAME = attribute1.Value;
                                                            }
                                                            if (attribute1.Name == "VALUE")
                                                            {
                                                                szVALUE = attribute1.Value;
                                                            }
                                                        }
                                                        // An area permission is added only if the user has
                                                        // none with the same name yet, so the first set
                                                        // processed wins. For example, if set 1 gives area
                                                        // "X" the value false and set 2 gives it true, "X"
                                                        // stays false.
                                                        bool update4 = false;
                                                        for (t = 0; t < UserRows[j].Area.Count; t++)
                                                        {
                                                            Permission2 permission21 = UserRows[j].Area[t];
                                                            if (permission21.Name == szNAME)
                                                            {
                                                                update4 = true;
                                                            }
                                                        }
                                                        if (!update4)
                                                        {
                                                            Permission2 permission22 = new Permission2();
                                                            UserRows[j].Area.Add(permission22);
                                                            permission22.Name = szNAME;
                                                            // VALUE is compared case-insensitively after
                                                            // trimming; only "true" turns the area on. Enabled
                                                            // area names are appended to App.szAreaRows, which
                                                            // is shared across all users, so the same name can
                                                            // appear more than once.
                                                            if (szVALUE.ToLower().Trim() == "true")
                                                            {
                                                                permission22.State = true;
                                                                App.szAreaRows.Add(szNAME);
                                                            }
                                                            else
                                                            {
                                                                permission22.State = false;
                                                            }

                                                            // JOBFUNCTION permissions nested under this area
                                                            // permission are attached to it. They are likewise
                                                            // deduplicated by name, with the first one kept.
                                                            // State and ID are parsed as integers, with 0 for
                                                            // bad text.
                                                            foreach (XElement element4 in element3.Descendants())
                                                            {
                                                                if (element4.Name == "JOBFUNCTION")
                                                                {
                                                                    foreach (XElement element5 in element4.Descendants())
                                                                    {
                                                                        if (element5.Name == "PERMISSION")
                                                                        {
                                                                            string szNAME1 = "";
                                                                            string szVALUE3 = "";
                                                                            string szID2 = "";
                                                                            foreach (XAttribute attribute1 in element5.Attributes())
                                                                            {
                                                                                if (attribute1.Name == "NAME")
                                                                                {
                                                                                    szNAME1 = attribute1.Value;
                                                                                }
                                                                                if (attribute1.Name == "VALUE")
                                                                                {
                                                                                    szVALUE3 = attribute1.Value;
                                                                                }
                                                                                if (attribute1.Name == "ID")
                                                                                {
                                                                                    szID2 = attribute1.Value;
                                                                                }
                                                                            }
                                                                            bool update5 = false;
                                                                            for (t = 0; t < permission22.JF.Count; t++)
                                                                            {
                                                                                Permission3 permission31 = permission22.JF[t];
                                                                                if (permission31.Name == szNAME1)
                                                                                {
                                                                                    update5 = true;
                                                                                }
                                                                            }
                                                                            if (!update5)
                                                                            {
                                                                                Permission3 permission32 = new Permission3();
                                                                                permission22.JF.Add(permission32);
                                                                                permission32.Name = szNAME1;
                                                                                permission32.State = Int32Parse(szVALUE3);
                                                                                permission32.ID = Int32Parse(szID2);
                                                                            }
                                                                        }

                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                            // Job-function permissions found directly in the set
                                            // are stored on the user's own JF list under the same
                                            // first-name-wins rule.
                                            if (element2.Name == "JOBFUNCTION")
                                            {
                                                foreach (XElement element3 in element2.Descendants())
                                                {
                                                    if (element3.Name == "PERMISSION")
                                                    {
                                                        string szNAME = "";
                                                        string szVALUE1 = "";
                                                        string szID1 = "";
                                                        foreach (XAttribute attribute1 in element3.Attributes())
                                                        {
                                                            if (attribute1.Name == "NAME")
                                                            {
                                                                szNAME = attribute1.Value;
                                                            }
                                                            if (attribute1.Name == "VALUE")
                                                            {
                                                                szVALUE1 = attribute1.Value;
                                                            }
                                                            if (attribute1.Name == "ID")
                                                            {
                                                                szID1 = attribute1.Value;
                                                            }
                                                        }
                                                        bool update4 = false;
                                                        for (t = 0; t < UserRows[j].JF.Count; t++)
                                                        {
                                                            Permission3 permission31 = UserRows[j].JF[t];
                                                            if (permission31.Name == szNAME)
                                                            {
                                                                update4 = true;
                                                            }
                                                        }
                                                        if (!update4)
                                                        {
                                                            Permission3 permission32 = new Permission3();
                                                            UserRows[j].JF.Add(permission32);
                                                            permission32.Name = szNAME;
                                                            permission32.State = Int32Parse(szVALUE1);
                                                            permission32.ID = Int32Parse(szID1);
                                                        }
                                                    }
                                                }
                                            }
                                            // PDA permissions map fixed names to integer fields on
                                            // the user. Names not listed are ignored, and a later
                                            // set with the same name overwrites an earlier value
                                            // here, unlike the area and job-function lists.
                                            if (element2.Name == "PDA")
                                            {
                                                foreach (XElement element3 in element2.Descendants())
                                                {
                                                    if (element3.Name == "PERMISSION")
                                                    {
                                                        string szNAME = "";
                                                        string szVALUE = "";
                                                        foreach (XAttribute attribute1 in element3.Attributes())
                                                        {
                                                            if (attribute1.Name == "NAME")
                                                            {
                                                                szNAME = attribute1.Value;
                                                            }
                                                            if (attribute1.Name == "VALUE")
                                                            {
                                                                szVALUE = attribute1.Value;
                                                            }
                                                        }
                                                        if (szNAME == "Care Plans") UserRows[j].CarePlans = Int32Parse(szVALUE);
                                                        if (szNAME == "Risk Assessments") UserRows[j].RiskAssessments = Int32Parse(szVALUE);
                                                        if (szNAME == "Health Assessments") UserRows[j].HealthAssessments = Int32Parse(szVALUE);
                                                        if (szNAME == "Body Map") UserRows[j].BodyMap = Int32Parse(szVALUE);
                                                        if (szNAME == "Social Care") UserRows[j].SocialCare = Int32Parse(szVALUE);
                                                        if (szNAME == "Readings") UserRows[j].Readings = Int32Parse(szVALUE);
                                                        if (szNAME == "Staff Details") UserRows[j].StaffDetails = Int32Parse(szVALUE);
                                                        if (szNAME == "DCM") UserRows[j].DCM = Int32Parse(szVALUE);
                                                        if (szNAME == "Rota") UserRows[j].Rota = Int32Parse(szVALUE);
                                                        if (szNAME == "Evaluations") UserRows[j].Evaluations = Int32Parse(szVALUE);
                                                        if (szNAME == "Messages") UserRows[j].Messages = Int32Parse(szVALUE);
                                                        if (szNAME == "Optimised") UserRows[j].Optimised = Int32Parse(szVALUE);
                                                        if (szNAME == "Clients") UserRows[j].Clients = Int32Parse(szVALUE);
                                                        if (szNAME == "Alarms") UserRows[j].Alarms = Int32Parse(szVALUE);
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // bYes becomes true if any currently selected area is among the areas just enabled for
            // the loaded users.
            bool bYes = false;
            for (int i = 0; i < App.szAreaRows.Count; ++i)
            {
                foreach (string item in App.mp.selectedAreas)
                {
                    if (item == App.szAreaRows[i]) 
                    {
                        bYes = true;
                    }
                }
            }
            
            // When nothing is selected, or none of the selection is still enabled, the selection
            // is replaced by every enabled area. For example, enabled areas "A" and "B" give the
            // stored string ";;;A;;;B;;;", while an empty list stores ";;;".
            if ((App.mp.selectedAreas.Count == 0) || !bYes)
            {
                string szNewAreas = ";;;";
                App.mp.selectedAreas.Clear();
                for (int i = 0; i < App.szAreaRows.Count; ++i)
                {
                    App.mp.selectedAreas.Add(App.szAreaRows[i]);
                    
                    szNewAreas += App.szAreaRows[i].ToString() + ";;;";
                }
                Application.Current.Properties["Areas"] = szNewAreas;
                // Runs on a background task so the UI thread is not blocked. It deletes the
                // current Firebase instance ID and then reads and requests a fresh token, using
                // sender "homecarelogger" with scope "FCM".
                Task.Run(() =>
                {
                    FirebaseInstanceId instance = FirebaseInstanceId.Instance;
                    instance.DeleteInstanceId();
                    string szToken = instance.Token;
                    string tag = instance.GetToken("homecarelogger", "FCM");

                });
            }
        }
    }
}
