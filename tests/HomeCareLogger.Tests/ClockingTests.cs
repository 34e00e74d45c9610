/*
 * Tests clocking in and out. OpenClockings reaches the clockings page and answers the four
 * permission requests, and Clock taps In or Out and gives the camera a code when one is passed.
 * Each test compares the clockings rows it produced, leaving out seeded rows, with expected wand
 * id, client, unit, direction, position and rota id. The cases cover a missing Carer ID, clocking
 * for a rota visit at and away from the house, and the QR Code and Geolocation methods chosen in
 * settings. They also cover clockings held while the server cannot be reached, which survive a
 * restart and are sent by 'Send Now', a refused permission, and a cancelled scan.
 */
using System.Collections.Generic;
using System.Linq;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    public class ClockingTests : UserTest
    {
        /// <summary>Clock In or Out on the clockings page; the camera reads the code unless it is null.</summary>
        void Clock(string button, string code = null)
        {
            Tap(button);
            // With no code the camera is not answered; this suits the 'Not at House' and
            // Geolocation paths, which need no scan.
            if (code != null) Answer(code);
            Pump();
        }

        void OpenClockings(string from = "Clock In/Out", bool allow = true)
        {
            Tap(from);
            // Four permission requests come before the page opens. Callers pass false where none
            // are expected.
            if (allow) for (int i = 0; i < 4; i++) Answer("allow");
            Pump();
        }

        /// <summary>Clocking method chosen on the settings page behind the PIN.</summary>
        void SetMethod(string method)
        {
            Tab("About");
            Tap("Settings");
            // The settings page sits behind the PIN 0000, and the chosen method only takes effect
            // once Save is tapped.
            Type(Entry("Password"), "0000");
            Tap("OK");
            Pick(Find<Picker>(), method);
            Tap("Save");
        }

        /// <summary>The held-clockings counter on Home: number and colour.</summary>
        (string, Color) Held() => (All<Label>()[1].Text, Label("Clocked Visits Held").TextColor);

        /// <summary>
        /// Rows whose appid is 'seed' are left out so only this test's clockings are compared,
        /// ordered by id, which is the order they were made.
        /// </summary>
        List<string[]> Clockings() => Db("SELECT wand_id, client_id, unit, direction, latitude, longitude, rota_id FROM clockings WHERE appid <> 'seed' ORDER BY id");

        [Fact]
        public void ClockIn_FromHome_StoresCodeAndPosition()
        {
            Start();
            OpenClockings();
            Assert.IsType<clockings>(Screen);
            Clock("Clock In");
            // Without a Carer ID the clocking is refused; the typed 'U7' is then stored as the
            // unit.
            ExpectAlert("Clock In / Out", "Please fill in your Carer ID before using this feature");
            Type(Find<Entry>(), "U7");
            SetGps(52.5, -1.25);
            Clock("Clock In", "QR101");
            // The code QR101 is stored with client 101 (as QR102 and QR103 give 102 and 103
            // below), and rota_id -1 because no rota visit was open.
            Assert.Equal(new[] { new[] { "QR101", "101", "U7", "In", "52.5", "-1.25", "-1" } }, Clockings());
            Tap("Back");
            // The held counter shows 0 in Green, and no dialog is left open.
            Assert.Equal(("0", Color.Green), Held());
            Assert.Empty(Phone.Dialogs);
        }

        [Fact]
        public void ClockInOut_ForRotaVisit_AtAndNotAtHouse()
        {
            Start();
            LogIn("john carer", "Carer2024!");
            Tap("My Rota");
            Pump();
            Tap(Find<Label>(l => l.Text == "10:00 - 10:45"));
            Pump();
            OpenClockings("Clock In / Out");
            Type(Find<Entry>(), "U7");
            SetGps(52.5, -1.25);
            Clock("Clock Out", "QR102");
            Tap("Back");
            // allow is false here, and the page opens directly on the client's 'Not at the clients
            // house' screen.
            OpenClockings("Clock In / Out Not at House", allow: false);
            Assert.True(Shows("Albert Jones") && Shows("Not at the clients house"));
            Clock("Clock In");
            // Clocking not at the house stores no wand id but keeps the client, the position and
            // the visit's rota id 9003.
            Assert.Equal(new[] { new[] { "QR102", "102", "U7", "Out", "52.5", "-1.25", "9003" }, new[] { "", "102", "U7", "In", "52.5", "-1.25", "9003" } },
                Clockings());

            while (!(Screen is shifts)) Tap("Back");
            Tap(Find<Button>(b => (b.ImageSource as FileImageSource)?.File == "Next.jpg"));
            Pump();
            Tap(Find<Label>(l => l.Text == "13:00 - 13:30"));
            Pump();
            // The later 13:00 visit does not offer clocking away from the house.
            Assert.False(Button("Clock In / Out Not at House").IsEnabled);
        }

        [Fact]
        public void Methods_QrOnly_AndGpsOnly_FromSettings()
        {
            // A preset 'Unit' property means no Carer ID has to be typed.
            Start(properties: new Dictionary<string, object> { ["Unit"] = "U7" });
            SetMethod("QR Code");
            SetGps(52.5, -1.25);
            OpenClockings();
            // With QR Code only, no position is stored even though a GPS fix is set.
            Clock("Clock In", "QR103");

            SetMethod("Geolocation");
            // Clearing the geolocator makes the next location request fail.
            Plugin.Geolocator.GeolocatorImplementation.Current = null;
            OpenClockings(allow: false);
            Clock("Clock Out");
            ExpectAlert("Clock In / Out", "Failed to get location");
            SetGps(52.5, -1.25);
            Clock("Clock Out");
            // Geolocation only stores the position but no wand id or client.
            Assert.Equal(new[] { new[] { "QR103", "103", "U7", "In", "", "", "-1" }, new[] { "", "", "U7", "Out", "52.5", "-1.25", "-1" } },
                Clockings());
        }

        [Fact]
        public void HeldClocking_KeptAcrossRestart_SentWithSendNow()
        {
            Start(properties: new Dictionary<string, object> { ["Unit"] = "U7" });
            // Nothing answers on loopback port 9, so the clocking is held and reported as a send
            // failure.
            SetServer("127.0.0.1:9");
            OpenClockings();
            Clock("Clock In", "QR101");
            ExpectAlert("Send Failure", "Clocking will be saved and downloaded on next successful attempt or when you do have mobile signal press 'SEND NOW' on the home page");
            Tap("Back");
            // One held clocking turns the counter Red.
            Assert.Equal(("1", Color.Red), Held());

            // Restart saves Properties and starts a new phone over the same data folder, and the
            // held clocking is still counted. The server still has no row.
            Restart();
            Assert.Equal(("1", Color.Red), Held());
            Assert.Empty(Clockings());
            SetServer(Server);
            Tap("Send Now");
            ExpectAlert("Success", "All your clocked visits have been uploaded successfully to your rota.");
            Assert.Equal(("0", Color.Green), Held());
            // Send Now uploads the held clocking, and the counter goes back to 0 in Green.
            Assert.Equal("QR101", Clockings().Single()[0]);
        }

        /// <summary>GetPermissions: one refusal among the four blocks clocking.</summary>
        [Fact]
        public void ClockTap_PermissionRefused_ShowsAlert()
        {
            Start();
            Tap("Clock In/Out");
            // A single refusal among the four requests is enough to block clocking and stay on
            // home.
            Answer("deny");
            for (int i = 0; i < 3; i++) Answer("allow");
            ExpectAlert("Permissions", "Camera and geolocation permissions must be granted to allow clockings");
            Assert.IsType<home>(Screen);
        }

        /// <summary>home.Clock with method Both: a cancelled scan sends nothing and leaves the wait page;
        /// a scan with no GPS fix is sent with a blank position.</summary>
        [Fact]
        public void ClockBoth_CancelledScanSendsNothing_NoFixSendsBlankPosition()
        {
            Start(properties: new Dictionary<string, object> { ["Unit"] = "U7" });
            OpenClockings();
            // A cancelled scan leaves the clockwait page showing and sends nothing.
            Clock("Clock In", "cancel");
            Assert.IsType<clockwait>(Screen);
            Assert.Empty(Clockings());
            Tap("Back");
            Clock("Clock In", "QR101");
            // With no GPS fix set, the scan is still sent, with a blank latitude and longitude.
            Assert.Equal(new[] { new[] { "QR101", "101", "U7", "In", "", "", "-1" } }, Clockings());
        }
    }
}
