/*
 * Runs the app's home page: it brands the controls from App.mp settings, opens the login and
 * clocking pages, and records clock in and out events. Clock gets a QR scan, a GPS fix or both,
 * chosen by the bNoQR flag or App.mp.m_nMethod. It builds a query string with every value passed
 * through App.Encrypt and hands it to App.mp.CallServerFunctionRetry, with HandleClock and
 * HandleClockFail as delegates. HandleClockFail queues a failed clocking in App.fds and saves it;
 * an "OK" reply to HandleClock, or a tap on Download_Tapped, reloads and resends held clockings.
 * WriteMessage paints the held count yellow while a send is under way and red or green afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace HomeCareLogger.Views
{
    [XamlCompilationAttribute (XamlCompilationOptions.Compile)]
    public partial class home : ContentPage
    {
        /// <summary>
        /// ActivityOccurred checks this flag: when true, the next activity goes back to the root
        /// page and clears the login ID. The constructor starts it false.
        /// </summary>
        public bool m_bLogOut;
        /// <summary>
        /// The constructor sets this to each newly built page, so it refers to the latest home
        /// instance. WriteMessage shows its success alert through it.
        /// </summary>
        public static home ip;
        /// <summary>
        /// Set to the current time on every ActivityOccurred call; it starts at construction time.
        /// </summary>
        public DateTime m_dtLastAction = DateTime.Now;
        /// <summary>
        /// Held count seen by the previous WriteMessage call. It is static, so all home instances
        /// share it. When it is above zero and a later WriteMessage(0) finds nothing held, the
        /// upload success alert is shown.
        /// </summary>
        static int lastNumber;

        public home()
		{
			// Must run before BrandPage and WriteMessage, since both write to lblCompany,
			// btnLogin, lblNumber and the other controls it creates.
			InitializeComponent ();
            ip = this;
            App.ip = this;
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            m_bLogOut = false;
            Waiter w = new Waiter();
            // Waiter.run is started as a separate task and is not awaited, so the constructor
            // carries on at once.
            Task.Factory.StartNew(Waiter.run);
            // Paints the held count at start-up. With lastNumber still zero, no success alert can
            // appear here.
            WriteMessage(0);

            // With no server setting, the import page is pushed on top. The push is not awaited,
            // so the constructor finishes first.
            if (App.mp.m_szServer == "")
            {
                Navigation.PushAsync(new HomeCareLogger.Views.import());
            }
        }

        /// <summary>
        /// Applies the company name and the colour string from App.mp to the label and the three
        /// buttons; Color.FromHex reads the colour as a hex string.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnClock.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnMessage.BackgroundColor = Color.FromHex(App.mp.m_szColour);

        }

        

        void Login_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new login(false));
        }

        async void Clock_Tapped(object sender, EventArgs e)
        {
           
                // Permissions are checked and requested before any navigation; the result is also
                // kept in App.bGranted.
                Boolean s = await GetPermissions();
                App.bGranted = s;
                if (!App.bGranted)
                {
                    await DisplayAlert("Permissions", "Camera and geolocation permissions must be granted to allow clockings", "Close");
                    return;
                }

               
                // Only reached when every requested permission came back Granted or Unknown.
                await Navigation.PushAsync(new clockings(-1, false, "", ""));
         

        }

        /// <summary>
        /// Marks user activity. If a logout is pending, the navigation stack is popped to the root
        /// page and App.mp.m_nLoginID is set to 0 before the timestamp is renewed.
        /// </summary>
        public void ActivityOccurred()
        {
            if (m_bLogOut)
            {
                Navigation.PopToRootAsync();
                App.mp.m_nLoginID = 0;
                m_bLogOut = false;
            }
            
            m_dtLastAction = DateTime.Now;
        }


        /// <summary>
        /// Works in two passes. First, each permission in the list is checked and those not Granted
        /// are collected; then they are all requested in one call. The result is true unless a
        /// requested permission comes back with a status other than Granted or Unknown, and the
        /// loop stops at the first such one. Example: Camera Denied after the request gives false.
        /// If nothing needs asking, the request is made with an empty array and true is returned.
        /// </summary>
        public static async System.Threading.Tasks.Task<Boolean> GetPermissions()
        {
            var permissionsGranted = true;

            List<Plugin.Permissions.Abstractions.Permission> needPermssions = new List<Plugin.Permissions.Abstractions.Permission>
            {
                Plugin.Permissions.Abstractions.Permission.Location,
                Plugin.Permissions.Abstractions.Permission.LocationAlways,
                Plugin.Permissions.Abstractions.Permission.LocationWhenInUse,
                Plugin.Permissions.Abstractions.Permission.Camera
            };

            List<Plugin.Permissions.Abstractions.Permission> permissionsNeededList = new List<Plugin.Permissions.Abstractions.Permission>();



            // If a check throws, the loop ends there, and permissions not yet checked are left out
            // of the request.
            try
            {
                foreach (var permissionType in needPermssions)
                {
                    var permissionResult =
                    await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(
                    permissionType);
                    if (permissionResult != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        permissionsNeededList.Add(permissionType);
                    }
                }
            }
            catch (Exception ex)
            { }


            // This call sits outside both try blocks, so an exception here reaches the awaiting
            // caller.
            var permissionsResult =
                await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                permissionsNeededList.ToArray());

            try
            {

                foreach (var permissionType in permissionsNeededList)
                {

                    var status = Plugin.Permissions.Abstractions.PermissionStatus.Unknown;
                    // A permission missing from the returned dictionary keeps the Unknown status
                    // and so counts as granted.
                    if (permissionsResult.ContainsKey(permissionType))
                        status = permissionsResult[permissionType];

                    //If one needed permission is not granted, permissionsGranted is set to false and loop is exited
                    if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted ||

                    status == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                    {
                        permissionsGranted = true;
                    }
                    else
                    {
                        permissionsGranted = false;
                        break;
                    }

                }

            }
            catch (Exception ex)
            { }




            return permissionsGranted;

        }


        /// <summary>
        /// Delegate for the server's reply to a clocking. A reply starting with "OK", such as "OK
        /// 12", loads the held clockings and sends them again. The length check skips Substring for
        /// replies shorter than two characters, where it would throw. The label is repainted either
        /// way and true is returned.
        /// </summary>
        public Boolean HandleClock(String szIn)
        {
            if (szIn.Length >= 2)
            {
                if (szIn.Substring(0, 2) == "OK")
                {
                    App.mp.LoadFailData();
                    App.mp.SendFailData();
                }
            }
            WriteMessage(0);
            return true;
        }

        /// <summary>
        /// Delegate for a clocking that could not be sent. The FailData is queued in App.fds and
        /// saved, so it counts toward the held total that WriteMessage shows in red. The alert is
        /// not awaited, so the repaint runs straight away, and true is always returned.
        /// </summary>
        public Boolean HandleClockFail(FailData fd)
        {
            App.fds.Add(fd);
            App.mp.SaveFailData();
            DisplayAlert("Send Failure", "Clocking will be saved and downloaded on next successful attempt or when you do have mobile signal press 'SEND NOW' on the home page", "OK");
            WriteMessage(0);
            return true;
        }

        /// <summary>
        /// Records one clock in or out in direction dirn. The order of tests picks the path: bNoQR
        /// first (location only, sent to MultiLocateWithID with szClientID), then m_nMethod 2 (QR
        /// scan then location), then 1 (QR scan only), then any other value (location only, with a
        /// blank wandID). After a successful scan or fix, each path paints the label yellow and
        /// calls parent.DropOut before sending.
        /// </summary>
        public async void Clock(String dirn, int nRotaID, clockwait parent, Boolean bNoQR, String szClientID)
        {

            int nMethod = App.mp.m_nMethod;
            // Without a Carer ID no clocking is attempted and parent is not touched.
            if (App.mp.m_szUnit == "")
            {
                await DisplayAlert("Clock In / Out", "Please fill in your Carer ID before using this feature", "Close");
                return;
            }
            
            // Captured before any scan or fix, so wandtime is the moment Clock was called, while
            // geotime is the fix's own timestamp. Both use "yyyy-MM-dd HH:mm:ss", so a time of
            // 2:05:09 pm is written as 14:05:09.
            DateTime dtNow = DateTime.Now;

            if (bNoQR)
            {
                Plugin.Geolocator.GeolocatorImplementation locator = new Plugin.Geolocator.GeolocatorImplementation();
                try
                {
                    // Waits up to 10 seconds for a fix. A timeout or other error lands in the
                    // catch, which shows an alert and drops out the parent.
                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10), null, false);
                    if (position != null)
                    {
                        // The fix's timestamp is turned into local time to match wandtime.
                        DateTime dtPos = position.Timestamp.DateTime.ToLocalTime();
                        WriteMessage(1);
                        parent.DropOut();



                        // Only this path uses MultiLocateWithID and sends clientID. Every value,
                        // including nRotaID as text, goes through App.Encrypt.
                        String szSend = "MultiLocateWithID?wandtime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) +
                                                "&clientID=" + App.Encrypt(szClientID) +
                                                "&buttonID=" + App.Encrypt(App.mp.m_szUnit) +
                                                "&direction=" + App.Encrypt(dirn) +
                                                "&latitude=" + App.Encrypt(position.Latitude.ToString()) +
                                                "&longitude=" + App.Encrypt(position.Longitude.ToString()) +
                                                "&geotime=" + App.Encrypt(dtPos.ToString("yyyy-MM-dd HH:mm:ss")) +
                                                "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                                                "&rotaid=" + App.Encrypt(nRotaID.ToString());
                        App.mp.CallServerFunctionRetry(this, szSend, false, HandleClock, HandleClockFail, true);
                    }


                }
                catch
                {
                    await DisplayAlert("Clock In / Out", "Failed to get location", "Close");
                    parent.DropOut();

                }
                return;
            }

            if (nMethod == 2)
            {
                ZXing.Mobile.MobileBarcodeScanner scanner = new ZXing.Mobile.MobileBarcodeScanner();
                Plugin.Geolocator.GeolocatorImplementation locator = new Plugin.Geolocator.GeolocatorImplementation();
                // A null scan result ends this path without sending anything.
                var result = await scanner.Scan();
                if (result != null)
                {
                    WriteMessage(1);
                    parent.DropOut();
                    try
                    {
                        // The scan alone is enough to clock: a null fix or a thrown error still
                        // sends the wand ID, with blank location fields.
                        var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10), null, false);
                        if (position != null)
                        {
                            DateTime dtPos = position.Timestamp.DateTime.ToLocalTime();
                            String szSend = "MultiQRAndLocate?wandtime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) +
                                                "&wandID=" + App.Encrypt(result.Text) +
                                                "&buttonID=" + App.Encrypt(App.mp.m_szUnit) +
                                                "&direction=" + App.Encrypt(dirn) +
                                                "&latitude=" + App.Encrypt(position.Latitude.ToString()) +
                                                "&longitude=" + App.Encrypt(position.Longitude.ToString()) +
                                                "&geotime=" + App.Encrypt(dtPos.ToString("yyyy-MM-dd HH:mm:ss")) +
                                                "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                                                "&rotaid=" + App.Encrypt(nRotaID.ToString());
                            App.mp.CallServerFunctionRetry(this, szSend, false, HandleClock, HandleClockFail, true);
                            
                        }
                        else
                        {
                            // With no fix, each location field carries a single space.
                            String szSend = "MultiQRAndLocate?wandtime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) +
                                                "&wandID=" + App.Encrypt(result.Text) +
                                                "&buttonID=" + App.Encrypt(App.mp.m_szUnit) +
                                                "&direction=" + App.Encrypt(dirn) +
                                                "&latitude=" + App.Encrypt(" ") +
                                                "&longitude=" + App.Encrypt(" ") +
                                                "&geotime=" + App.Encrypt(" ") +
                                                "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                                                "&rotaid=" + App.Encrypt(nRotaID.ToString());
                            App.mp.CallServerFunctionRetry(this, szSend, false, HandleClock, HandleClockFail, true);
                        }


                    }
                    catch
                    {
                        // The alert below is reached only if building or handing off this fallback
                        // request throws.
                        try
                        {

                            String szSend = "MultiQRAndLocate?wandtime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) +
                                            "&wandID=" + App.Encrypt(result.Text) +
                                            "&buttonID=" + App.Encrypt(App.mp.m_szUnit) +
                                            "&direction=" + App.Encrypt(dirn) +
                                            "&latitude=" + App.Encrypt(" ") +
                                            "&longitude=" + App.Encrypt(" ") +
                                            "&geotime=" + App.Encrypt(" ") +
                                            "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                                            "&rotaid=" + App.Encrypt(nRotaID.ToString());
                            App.mp.CallServerFunctionRetry(this, szSend, false, HandleClock, HandleClockFail, true);
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Clock In / Out", "Unrecoverable geolocation error occurred - " + ex.Message, "Close");

                            parent.DropOut();
                        }

                    }

                }
                return;
            }

            if (nMethod == 1)
            {
                // Method 1 never asks for a location, so all three location fields are blank.
                ZXing.Mobile.MobileBarcodeScanner scanner = new ZXing.Mobile.MobileBarcodeScanner();
                var result = await scanner.Scan();
                if (result != null)
                {
                    WriteMessage(1);
                    parent.DropOut();
                    String szSend = "MultiQRAndLocate?wandtime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) +
                                    "&wandID=" + App.Encrypt(result.Text) +
                                    "&buttonID=" + App.Encrypt(App.mp.m_szUnit) +
                                    "&direction=" + App.Encrypt(dirn) +
                                    "&latitude=" + App.Encrypt(" ") +
                                    "&longitude=" + App.Encrypt(" ") +
                                    "&geotime=" + App.Encrypt(" ") +
                                    "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                                    "&rotaid=" + App.Encrypt(nRotaID.ToString());
                    App.mp.CallServerFunctionRetry(this, szSend, false, HandleClock, HandleClockFail, true);
                }
                return;
            }

            // Any method other than 1 or 2 sends the location with a blank wandID.
            Plugin.Geolocator.GeolocatorImplementation locator2 = new Plugin.Geolocator.GeolocatorImplementation();
            try
            {
                var position = await locator2.GetPositionAsync(TimeSpan.FromSeconds(10), null, false);
                if (position != null)
                {
                    DateTime dtPos = position.Timestamp.DateTime.ToLocalTime();
                    WriteMessage(1);
                    parent.DropOut();
                    String szSend = "MultiQRAndLocate?wandtime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) +
                                        "&wandID=" + App.Encrypt(" ") +
                                        "&buttonID=" + App.Encrypt(App.mp.m_szUnit) +
                                        "&direction=" + App.Encrypt(dirn) +
                                        "&latitude=" + App.Encrypt(position.Latitude.ToString()) +
                                        "&longitude=" + App.Encrypt(position.Longitude.ToString()) +
                                        "&geotime=" + App.Encrypt(dtPos.ToString("yyyy-MM-dd HH:mm:ss")) +
                                        "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                                        "&rotaid=" + App.Encrypt(nRotaID.ToString());
                    App.mp.CallServerFunctionRetry(this, szSend, false, HandleClock,HandleClockFail,true);
                }


            }
            catch
            {
                
                await DisplayAlert("Clock In / Out", "Failed to get location", "Close");
                parent.DropOut();

            }

            

        }

        /// <summary>
        /// Paints the held-clockings label from App.fds.Count. A value of 0 means a send has
        /// finished: red with btnMessage enabled while anything is held, green and disabled when
        /// nothing is. Any other value means a send is under way and shows yellow. Example: with
        /// three held, Download_Tapped paints yellow and sets lastNumber to 3; if a later
        /// WriteMessage(0) finds none held, the success alert appears.
        /// </summary>
        public void WriteMessage(int newMessage)
        {
            if (newMessage == 0)
            {
                if (App.fds.Count > 0)
                {
                    lblNumber.TextColor = Color.Red;
                    lblNumber.Text = App.fds.Count.ToString();
                    lblMessage.Text = "Clocked Visits Held";
                    lblMessage.TextColor = Color.Red;
                    btnMessage.IsEnabled = true;

                }
                else
                {
                    if (lastNumber > 0)
                    {
                        // Shown through home.ip, the latest home page, and not awaited.
                        home.ip.DisplayAlert("Success", "All your clocked visits have been uploaded successfully to your rota.", "Close");
                    }
                    lblNumber.TextColor = Color.Green;
                    lblNumber.Text = App.fds.Count.ToString();
                    lblMessage.Text = "Clocked Visits Held";
                    lblMessage.TextColor = Color.Green;
                    btnMessage.IsEnabled = false;


                }


            }
            else
            {
                lblNumber.TextColor = Color.Yellow;
                lblNumber.Text = App.fds.Count.ToString();
                lblMessage.Text = "Clocked Visits Held";
                lblMessage.TextColor = Color.Yellow;
                btnMessage.IsEnabled = true;
            }
            // Updated on every call, the yellow path included, so the success alert fires only for
            // the first zero after a non-zero count.
            lastNumber = App.fds.Count;
           

        }

        /// <summary>
        /// Manual resend. The label turns yellow first, then the held clockings are loaded and
        /// sent; the red or green state returns on the next WriteMessage(0) call, such as the one
        /// in HandleClock.
        /// </summary>
        void Download_Tapped(object sender, EventArgs e)
        {
            WriteMessage(1);
            App.mp.LoadFailData();
            App.mp.SendFailData();
        }


    }
}
