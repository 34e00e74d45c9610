/*
 * Holds the app's persisted settings and shared state, builds the tabbed main page, and talks to a
 * web service over HTTP POST. The constructor reloads settings, selected areas and a queue of
 * failed calls from Application.Current.Properties, then builds the main page.
 * CallServerFunctionRetryOff sends a call, cuts a payload out of the response using ;;; markers,
 * optionally decrypts it with AES-ECB through Decrypt, can cache it for offline reads, and reports
 * through the caller's success or failure callback. The queue in fds is persisted by SaveFailData
 * and resent one entry at a time through SendFailData and HandleClock.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PCLCrypto;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using System.Net;
using System.IO;
using HomeCareLogger.Views;

namespace HomeCareLogger
{
    public partial class App : Application
    {
        /// <summary>
        /// Single instance, assigned in the constructor; SetMainPage and the callbacks reach
        /// instance state through it, so it must be set before any of them run.
        /// </summary>
        public static App mp = null;
        public int m_nLoginID = 0;

        public string m_szServer = "";  // Blank is default setting
        /// <summary>
        /// Parsed with Int32Parse when a call is built, so a value such as 1.2 counts as 0; only
        /// values above 1017 add the login ID to nProject.
        /// </summary>
        public static string m_szServiceVer = "";
        public string m_szLastUser = "";  // Blank is default setting
        public string m_szID = "2.71";
        public int m_nProject = 1;
        public static string m_szCustomer = "";
        public string m_szUnit = "";
        public int m_nMethod = 2;
        public int m_nTimeOut = 300;
        public string m_szPIN = "0000";
        public string m_szName = "sytaVan Ltd";
        public string m_szColour = "#99D9EA";
        public string m_szTextColour = "#000000";
        public string m_szImage = "";

        /// <summary>
        /// Filled by the constructor from the Areas property, one entry per non-empty
        /// ;;;-terminated segment.
        /// </summary>
        public List<string> selectedAreas = new List<string>();

        public string szLogID = "0";

        static public List<String> szAreaRows;

        /// <summary>
        /// Persisted under the Unique property; CreateUniqueIdentifier replaces it.
        /// </summary>
        public static String m_szUnique = "";

        public static bool bGranted = false;

        /// <summary>
        /// Queue of calls to resend, oldest first; only element 0 is ever sent, and HandleClock
        /// removes it after success.
        /// </summary>
        public static List<FailData> fds = null;  // list of failed datasets


        public static home ip = null;

        public App()
        {
            InitializeComponent();

            // The list must exist before LoadFailData fills it further down.
            fds = new List<FailData>();

            mp = this;

            if (Current.Properties.ContainsKey("Ver"))
            {
                m_szServiceVer = Current.Properties["Ver"] as string;
            }

            if (Current.Properties.ContainsKey("Areas"))
            {
                // split content of areasstring into array of areas
                String szString = Current.Properties["Areas"] as string;
                // Each area is terminated by ;;;, so text after the last marker is ignored. For
                // A;;;;;;B;;; the result is A and B; the empty middle segment is skipped.
                int n = 0, nFound;
                while ((nFound = szString.IndexOf(";;;", n)) != -1)
                {
                    if (szString.Substring(n, nFound - n) != null && szString.Substring(n, nFound - n) != "")
                    {
                        selectedAreas.Add(szString.Substring(n, nFound - n));
                    }
                    n = nFound + 3;
                }
            }
            if (Current.Properties.ContainsKey("IPAddress"))
            {
                m_szServer = Current.Properties["IPAddress"] as string;
            }
            if (Current.Properties.ContainsKey("User"))
            {
                m_szLastUser = Current.Properties["User"] as string;
            }
            if (Current.Properties.ContainsKey("Project"))
            {
                // A missing, non-string or non-numeric value becomes 0 through Int32Parse.
                m_nProject = mp.Int32Parse(Current.Properties["Project"] as string);
            }
            if (Current.Properties.ContainsKey("Unit"))
            {
                m_szUnit = Current.Properties["Unit"] as string;
            }
            if (Current.Properties.ContainsKey("TimeOut"))
            {
                m_nTimeOut = mp.Int32Parse(Current.Properties["TimeOut"] as string);
            }
            if (Current.Properties.ContainsKey("Method"))
            {
                m_nMethod = mp.Int32Parse(Current.Properties["Method"] as string);
            }
            if (Current.Properties.ContainsKey("PIN"))
            {
                m_szPIN = Current.Properties["PIN"] as string;
            }
            if (Current.Properties.ContainsKey("Name"))
            {
                m_szName = Current.Properties["Name"] as string;
            }
            if (Current.Properties.ContainsKey("Colour"))
            {
                m_szColour = Current.Properties["Colour"] as string;
            }
            if (Current.Properties.ContainsKey("TextColour"))
            {
                m_szTextColour = Current.Properties["TextColour"] as string;
            }
            if (Current.Properties.ContainsKey("Image"))
            {
                m_szImage = Current.Properties["Image"] as string;
            }
            if (Current.Properties.ContainsKey("Unique"))
            {
                m_szUnique = Current.Properties["Unique"] as string;
            }

            // Restores the resend queue; it is not resent here, only when SendFailData is called.
            LoadFailData();   // Set up any previously failed postings


            // Runs last because it reads m_szColour through App.mp, which is only correct once the
            // stored colour is loaded.
            SetMainPage();
        }

        /// <summary>
        /// Returns 0 for anything Int32.Parse rejects: null, non-numeric text or a value outside
        /// the Int32 range.
        /// </summary>
        public int Int32Parse(String szIn)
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
        /// Success callback used while draining fds. The response text is ignored. The sent head
        /// entry is dropped and the queue saved before the next head is sent, so the stored list
        /// never keeps an entry that has already gone.
        /// </summary>
        public Boolean HandleClock(string szIn)
        {
            fds.RemoveAt(0);
            SaveFailData();

            if (fds.Count > 0)
            {
                FailData fd = fds[0];
                // The same two callbacks are passed again, so each success starts the next send
                // until the queue is empty.
                CallServerFunctionRetry(null, fd.function, false, HandleClock, HandleClockFail, true);
            }

            home.ip.WriteMessage(0);

            return true;
        }

        /// <summary>
        /// Failure callback while draining; fds is left unchanged, so the entry that failed stays
        /// at the head for the next SendFailData.
        /// </summary>
        public Boolean HandleClockFail(FailData fd)
        {
            home.ip.WriteMessage(0);
            home.ip.DisplayAlert("Upload failed", "The upload of your clocked visit(s) has not succeeded at this time. You are probably out of network range. Please check your mobile signal or try again later.", "Close");

            return true;
        }

        /// <summary>
        /// Starts draining the queue by sending only the head entry; HandleClock carries on from
        /// there. With an empty queue nothing is sent.
        /// </summary>
        public Boolean SendFailData()
        {
            if (fds.Count > 0)
            {
                FailData fd = fds[0];
                CallServerFunctionRetry(null, fd.function, false, HandleClock, HandleClockFail, true);
            }

            return true;
        }
 
        /// <summary>
        /// Stores each queued function string followed by +++; error text is not kept. A function
        /// containing +++ would reload as two entries.
        /// </summary>
        public void SaveFailData()
        {
            String szString = "";
            foreach (FailData fd in fds)
            {
                szString += fd.function + "+++";
            }
            Current.Properties["FailData"] = szString;
        }

        /// <summary>
        /// Uses the current local tick count as text, so the value is numeric and only as unique as
        /// the clock's resolution.
        /// </summary>
        public void CreateUniqueIdentifier()
        {
            m_szUnique = DateTime.Now.Ticks.ToString();
            Current.Properties["Unique"] = m_szUnique;
        }



        /// <summary>
        /// Parses the +++ terminated list written by SaveFailData into fresh FailData entries with
        /// only function set. Unlike the area list, empty segments are kept, so a+++b+++ gives two
        /// entries and a+++ +++ gives two, one blank.
        /// </summary>
        public void LoadFailData()
        {
            if (Current.Properties.ContainsKey("FailData"))
            {
                String szString = Current.Properties["FailData"] as string;
                int n = 0, nFound;
                // Clearing first keeps a reload from adding the stored entries twice.
                fds.Clear();
                while ((nFound = szString.IndexOf("+++", n)) != -1)
                {
                    String szTemp = szString.Substring(n, nFound - n);
                    FailData fd = new FailData();
                    fd.function = szTemp;
                    fds.Add(fd);
                    n = nFound + 3;
                }
            }
        }

        /// <summary>
        /// Replaces the whole main page with a tab bar holding Home and About, each wrapped in a
        /// NavigationPage so it can push further pages.
        /// </summary>
        public static void SetMainPage()
        {
            var rootPage = Application.Current;

            var tabbedPage = new TabbedPage();
            // Device.OnPlatform takes the iOS, Android and Windows values in that order, so the
            // tab icons are set only on iOS.
            tabbedPage.Children.Add(
                new NavigationPage(new home())
                {
                    Title = "Home", Icon = Device.OnPlatform("tab_feed.png", null, null)
                });
            tabbedPage.Children.Add(
                new NavigationPage(new AboutPage())
                {
                    Title = "About", Icon = Device.OnPlatform("tab_about.png", null, null)
                });

            // Color.FromHex reads the stored colour string, such as the default #99D9EA.
            tabbedPage.BarBackgroundColor = Color.FromHex(App.mp.m_szColour);

            rootPage.MainPage = tabbedPage;
        }

        /// <summary>
        /// Decrypts with the given algorithm and a key made from derivedKeyBuffer, passing no IV.
        /// Any exception is swallowed and null is returned, which Decrypt turns into an empty
        /// string.
        /// </summary>
        private static byte[] decryptDataBuffer(byte[] derivedKeyBuffer, byte[] stringToDecrypt, SymmetricAlgorithm algNameString, 
            int keysize, byte[] ivBuffer)
        {
            byte[] decryptedDataBuffer = null;

            try
            {
                byte[] rawDataBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(stringToDecrypt);
                var alg = PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(algNameString);
                var cryptoKeyBuffer = alg.CreateSymmetricKey(derivedKeyBuffer);
                decryptedDataBuffer = PCLCrypto.WinRTCrypto.CryptographicEngine.Decrypt(cryptoKeyBuffer, rawDataBuffer, null);

            }
            catch (Exception ex)
            {
            }

            return decryptedDataBuffer;
        }

        /// <summary>
        /// Encrypts the buffer under a key made from derivedKeyBuffer with no IV; returns null if
        /// any step throws.
        /// </summary>
        private static byte[] encryptDataBuffer(byte[] derivedKeyBuffer, byte[] bufferToEncrypt, SymmetricAlgorithm algNameString,
            int keysize, byte[] ivBuffer)
        {
            byte[] encryptedDataBuffer = null;

            try
            {
                var alg = PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(algNameString);
                var cryptoKeyBuffer = alg.CreateSymmetricKey(derivedKeyBuffer);
                byte[] rawDataBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(bufferToEncrypt);
                byte[] encryptedBuffer = PCLCrypto.WinRTCrypto.CryptographicEngine.Encrypt(cryptoKeyBuffer, rawDataBuffer, null);
                PCLCrypto.WinRTCrypto.CryptographicBuffer.CopyToByteArray(encryptedBuffer, out encryptedDataBuffer);
            }
            catch (Exception ex)
            {
            }

            return encryptedDataBuffer;
        }

        /// <summary>
        /// Produces an uppercase hex string of the AES-ECB ciphertext of Data, two characters per
        /// byte. Any exception, including a null result from encryptDataBuffer, leaves the empty
        /// string.
        /// </summary>
        public static string Encrypt(string Data)
        {
            string szEncrypt = "";

            try
            {
                SymmetricAlgorithm algorithm = SymmetricAlgorithm.AesEcb;
                int nLength = Data.Length;

                // Always pads to the next whole multiple of 32 bytes with at least one extra
                // block: 10 characters give 32 bytes, 32 give 64, 40 give 64, and an empty string
                // gives 32.
                nLength = (nLength / 32 * 32) + 32;

                byte[] binary_string = new byte[nLength];

                for (int i = 0; i < Data.Length; i++)
                {
                    // Each character keeps only its low 8 bits, so text must be single-byte; the
                    // right single quote U+2019 is first mapped to an ASCII apostrophe.
                    uint a = Data[i];
                    if (a == 0x2019)
                    {
                        a = 0x27;
                    }
                    binary_string[i] = (byte)a;

                }
                // Zero-fills the padding; Decrypt does not strip these zeros, so decrypted text
                // can end in NUL characters.
                for (int i = Data.Length; i < nLength; i++)
                {
                    binary_string[i] = 0;
                }

                string key = "YOUR-32-CHARACTER-ENCRYPTION-KEY";// you key here
                // The key bytes are the UTF-8 bytes of this fixed string; Decrypt builds the same
                // bytes, and the two must match.
                var SALT = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(key, System.Text.Encoding.UTF8);
                byte[] iv = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary("", System.Text.Encoding.UTF8);

                byte[] encrypted = encryptDataBuffer(SALT, binary_string, algorithm, SALT.Length, iv);

                foreach (int val in encrypted)
                {
                    szEncrypt += val.ToString("X2");
                }
            }
            catch (Exception ex)
            {
            }
            return szEncrypt;
        }

        /// <summary>
        /// Reverses Encrypt: turns the hex text back into bytes, decrypts, and reads the result as
        /// UTF-8. A failed decryption returns an empty string.
        /// </summary>
        public string Decrypt(string szInput)
        {
            SymmetricAlgorithm algorithm = SymmetricAlgorithm.AesEcb;

            string key = "YOUR-32-CHARACTER-ENCRYPTION-KEY";// you key here
            var SALT = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(key, System.Text.Encoding.UTF8);
            byte[] iv = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary("", System.Text.Encoding.UTF8);

            int n;
            // An odd trailing character is dropped, since only whole pairs are read.
            byte[] binary_string = new byte[szInput.Length / 2];
            for (n = 0; n < szInput.Length / 2; n++)
            {
                uint a = szInput[n * 2];
                uint b = szInput[(n * 2) + 1];
                uint c = 0;

                // Only uppercase A-F and digits are read as hex, which matches the X2 format
                // Encrypt writes. For 3F the byte is 3*16 + 15 = 63.
                if (a >= 65 && a <= 70)
                {
                    c = (a - 65 + 10) * 16;
                }
                else if (a >= 48 && a <= 57)
                {
                    c = (a - 48) * 16;
                }
                else
                    c = 0;

                if (b >= 65 && b <= 70)
                {
                    c += b - 65 + 10;
                }
                else if (b >= 48 && b <= 57)
                {
                    c += b - 48;
                }
                else
                    c = 0;

                binary_string[n] = (byte)c;
            }

            byte[] decrypted = decryptDataBuffer(SALT, binary_string, algorithm, SALT.Length, iv);
            if (decrypted == null)
                return "";
            return PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertBinaryToString(System.Text.Encoding.UTF8, decrypted);
        }

        /// <summary>
        /// Maps each character to one byte, replacing anything above 0x7F with a question mark, so
        /// the result has exactly one byte per character.
        /// </summary>
        public byte[] StringToAscii(string s)
        {
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                if (ch <= 0x7f)
                    retval[ix] = (byte)ch;
                else
                    retval[ix] = (byte)'?';
            }
            return retval;
        }

        /// <summary>
        /// Splits a response into a jagged array: rows end with ;;; and columns are separated by
        /// :::. The first pass counts rows and takes the column count from the first row only; the
        /// second pass fills the arrays.
        /// </summary>
        public string[][] getReturnedRows(string szResponse)
        {
            int n = 0, nFound;
            int x = 0;
            int nCols = 1;

            while ((nFound = szResponse.IndexOf(";;;", n)) != -1)
            {
                String szRow = szResponse.Substring(n, nFound - n);
                if (x == 0)
                {
                    // Work out the number of cols by counting the colons
                    int nInside = 0, nInsideFound;
                    // nCols starts at 1, so a:::b:::c gives 3. Every later row must have no more
                    // separators than the first; rows with fewer leave null cells at the end.
                    while ((nInsideFound = szRow.IndexOf(":::", nInside)) != -1)
                    {
                        nInside = nInsideFound + 3;
                        nCols++;
                    }
                }
                n = nFound + 3;
                x++;
            }

            // Now we know the number of rows and the number of cols, so initialise the data arrays
            string [][] szInfo = new string[x][];
            n = 0;
            x = 0;

            while ((nFound = szResponse.IndexOf(";;;", n)) != -1)
            {
                String szRow = szResponse.Substring(n, nFound - n);

                int nRowStart = 0, nRowEnd = 0;
                int nColNum = 0;
                String[] szRowData = new string[nCols];
                while ((nRowEnd = szRow.IndexOf(":::", nRowStart)) != -1)
                {
                    String szColData = szRow.Substring(nRowStart, nRowEnd - nRowStart);
                    szRowData[nColNum] = szColData;
                    nRowStart = nRowEnd + 3;
                    nColNum++;
                }
                // Last term is the final col and should not have :::
                String szLast = szRow.Substring(nRowStart, szRow.Length - nRowStart);
                if (nColNum < szRowData.Length)
                {
                    szRowData[nColNum] = szLast;
                }

                if (x < szInfo.Length)
                {
                    szInfo[x] = szRowData;
                }
                n = nFound + 3;
                x++;
            }

            return szInfo;
        }


        /// <summary>
        /// Online-only form of CallServerFunctionRetryOff: nothing is cached and no offline read is
        /// done.
        /// </summary>
        public void CallServerFunctionRetry(Page pg, String szFunction, Boolean bSend, Func<string, Boolean> HandleOutput,
            Func<FailData, Boolean> HandleFail, Boolean bDecrypt = true)
        {
            CallServerFunctionRetryOff(pg, szFunction, bSend, HandleOutput, HandleFail, bDecrypt, null, false);
        }
        
        /// <summary>
        /// Runs one service call and reports through exactly one of the callbacks. Being async
        /// void, the caller cannot await it, so all results, including cached offline ones, arrive
        /// only through HandleOutput or HandleFail. When pg is given, a WaitPopup is shown for the
        /// duration.
        /// </summary>
        public async void CallServerFunctionRetryOff(Page pg, String szFunction, Boolean bSend, Func<string, Boolean> HandleOutput,
            Func<FailData, Boolean> HandleFail, Boolean bDecrypt, String SaveName, Boolean offline)
        {
            // Offline with a cache name: cached data is used only if it was saved for the current
            // user, and it is always decrypted here, whatever bDecrypt says. Any other case hands
            // an empty string to HandleOutput.
            if(offline == true && SaveName != null)
            {
                if (Current.Properties.ContainsKey(SaveName + "User") && Current.Properties[SaveName + "User"] as string == App.mp.m_szLastUser)
                {
                    if (Current.Properties.ContainsKey(SaveName))
                    {
                        HandleOutput(Decrypt(Current.Properties[SaveName] as string));
                    }
                    else
                    {
                        HandleOutput("");
                    }
                }
                else
                {
                    HandleOutput("");
                }              
                return;
            }
            else if(offline == true)
            {
                HandleOutput("");
                return;
            }

            WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;

            if (pg != null)
                await pg.Navigation.PushPopupAsync(new WaitPopup());

            try
            {
                // The query part of szFunction goes into the POST body and IncludeProject is
                // appended to the method name. For GetVisits?nUser=5, project 1, login 42 and
                // service version 1020, this posts nUser=5&nProject=1;42 to
                // .../GetVisitsIncludeProject.
                string url = "http://" + m_szServer + "/GPSService/Service1.asmx/" + szFunction;
                int n = url.IndexOf('?');
                string szFirst = url;
                string szSecond = "";
                string szProject;
 
                if (mp.Int32Parse(m_szServiceVer) > 1017)
                {
                    szProject = m_nProject.ToString() + ";" + m_nLoginID.ToString();
                }
                else
                {
                    szProject = m_nProject.ToString();
                }

                if (n != -1)
                {

                    szFirst = url.Substring(0, n) + "IncludeProject";
                    szSecond = url.Substring(n + 1, url.Length - n - 1) + "&nProject=" + szProject;
                }
                else
                {
                    szFirst = url + "IncludeProject";
                    szSecond = "nProject=" + szProject;
                }

                System.Net.WebRequest request = System.Net.WebRequest.Create(szFirst);

                // Set the Method property of the request to POST.
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";

                // The body is sent as single-byte ASCII, so non-ASCII characters arrive as
                // question marks.
                byte[] postBytes = StringToAscii(szSecond);

                Stream os = null;

                try
                {   // send the Post

                    os = await request.GetRequestStreamAsync();

                    if (postBytes.Length > 0)
                        os.Write(postBytes, 0, postBytes.Length); // push it out
                }
                catch (WebException ex)
                {
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = ex.Message;

                    if (pg != null)
                        await pg.Navigation.PopAllPopupAsync(true);

                    HandleFail(fd);
                    return;
                }
                finally
                {
                    if (os != null)
                    {
                        os.Dispose();
                    }
                }
   
                response = await request.GetResponseAsync();
 
                dataStream = response.GetResponseStream();
                // Open the stream using a StreamReader for easy access.
                reader = new StreamReader(dataStream);
                // Read the content.
                string responseFromServer = reader.ReadToEnd();
 
                string szData = "";

                // A Sync;;; ... ;;;Sync block carries several values to cache instead of one
                // result. Each entry is value:::ID;;;, so AB12:::Visits;;;CD34:::Areas;;; stores
                // AB12 under Visits and CD34 under Areas, each with the current user and local
                // time.
                int nDataStart = responseFromServer.IndexOf("Sync;;;", 0);
                if(nDataStart != -1)
                {
                    int nDataEnd = responseFromServer.IndexOf(";;;Sync", nDataStart + 7);
                    if (nDataEnd != -1)
                    {
                        szData = responseFromServer.Substring(nDataStart + 7, (nDataEnd - (nDataStart + 7)));

                        int nPos = 0;
                        // Starting at -3 makes the first search begin at index 0, and it keeps
                        // later searches just past each ;;;.
                        int nSavePos = -3;


                        while ((nPos = szData.IndexOf(":::", nSavePos + 3)) != -1)
                        {
                            String szValue = szData.Substring(nSavePos + 3, nPos - (nSavePos + 3));

                            nSavePos = szData.IndexOf(";;;", nPos + 3);
                            if (nSavePos != -1)
                            {
                                String szID = szData.Substring(nPos + 3, nSavePos - (nPos + 3));

                                // Values are stored as received; the offline path decrypts them on
                                // read, so entries stay in the form Decrypt expects.
                                Current.Properties[szID] = szValue;
                                Current.Properties[szID + "User"] = App.mp.m_szLastUser;
                                Current.Properties[szID + "Time"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                            }
                        }
                        reader.Dispose();
                        response.Dispose();

                        if (pg != null)
                            await pg.Navigation.PopAllPopupAsync(true);

                        // A sync call always reports an empty string; callers read the stored
                        // properties instead.
                        HandleOutput("");
                        return;
                    }
                    else
                    {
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
                        FailData fd = new FailData();
                        fd.function = szFunction;
                        fd.error = "No return data";

                        if (pg != null)
                            await pg.Navigation.PopAllPopupAsync(true);

                        HandleFail(fd);
                        return;
                    }
                }
                else
                {
                    // Normal responses carry one payload between the first two ;;; markers;
                    // without both markers the call counts as failed with No return data.
                    int nStart = responseFromServer.IndexOf(";;;", 0);
                    if (nStart != -1)
                    {
                        int nEnd = responseFromServer.IndexOf(";;;", nStart + 3);
                        if (nEnd != -1)
                        {
                            szData = responseFromServer.Substring(nStart + 3, (nEnd - (nStart + 3)));
                        }
                        else
                        {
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
                            FailData fd = new FailData();
                            fd.function = szFunction;
                            fd.error = "No return data";

                            if (pg != null)
                                await pg.Navigation.PopAllPopupAsync(true);

                            HandleFail(fd);
                            return;
                        }
                    }
                    else
                    {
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
                        FailData fd = new FailData();
                        fd.function = szFunction;
                        fd.error = "No return data";

                        if (pg != null)
                            await pg.Navigation.PopAllPopupAsync(true);

                        HandleFail(fd);
                        return;
                    }
                }

                string decryptedDataString = szData;
                // bDecrypt lets callers take the payload as sent, for calls whose answer is not
                // encrypted.
                if (bDecrypt)
                {
                    decryptedDataString = Decrypt(szData);
                }

                // The raw payload, not the decrypted text, is cached, which is why the offline
                // branch decrypts it.
                if(SaveName != null && offline == false)
                {
                    Current.Properties[SaveName] = szData;
                    Current.Properties[SaveName + "User"] = App.mp.m_szLastUser;
                    Current.Properties[SaveName + "Time"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                }

                // A failing popup close is ignored so that it cannot stop the success callback.
                try
                {
                    if (pg != null)
                        await pg.Navigation.PopAllPopupAsync(true);
                }
                catch
                {
                }
                // An exception thrown by HandleOutput lands in the outer catch, so HandleFail is
                // then called as well.
                HandleOutput(decryptedDataString);
 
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
            catch(Exception ex)
            {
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
                FailData fd = new FailData();
                fd.function = szFunction;
                fd.error = ex.Message;

                // The popup close is guarded so that HandleFail is still reached.
                try
                {
                    if (pg != null)
                        await pg.Navigation.PopAllPopupAsync(true);
                }
                catch
                {
                    
                }
                HandleFail(fd);
                return;
            }
        }
    }
}
