/*
 * Tests start-up and the About tab: the import screen shown without a server, the version page,
 * settings behind a PIN that survive a restart, and fixed input/output pairs for the app's string
 * encryption. These tests derive from PhoneTest and start the phone themselves.
 */
using System.Linq;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void Start_WithNoServer_OpensImportFirst_ThenHome()
        {
            // Without a server the first screen is import; Cancel falls back to home, where Send
            // Now is disabled.
            Start(withServer: false);
            Assert.IsType<import>(Screen);
            Tap("Cancel");
            Assert.IsType<home>(Screen);
            Assert.True(Shows("sytaVan Ltd"));
            Button("Login");
            Button("Clock In/Out");
            Assert.False(Button("Send Now").IsEnabled);
        }

        [Fact]
        public void AboutTab_ShowsVersionAndCompany()
        {
            Start();
            Assert.IsType<home>(Screen);
            Tab("About");
            Assert.True(Shows("HomeCareLogger 2.71"));
            Assert.True(Shows("sytaVan Ltd"));
            Tab("Home");
            Assert.IsType<home>(Screen);
        }

        [Fact]
        public void Settings_BehindPin_AreKeptAfterRestart()
        {
            Start();
            Tab("About");
            Tap("Settings");
            Type(Entry("Password"), "1234");
            Tap("OK");
            // A wrong PIN raises an alert and leaves the About page in place. The default PIN
            // opens settings, and Entry(3) sets a new PIN that the restart then requires.
            ExpectAlert("PIN Authority", "PIN incorrect");
            Assert.IsType<AboutPage>(Screen);

            Tap("Settings");
            Type(Entry("Password"), "0000");
            Tap("OK");
            Assert.IsType<settings>(Screen);
            Type(Entry(0), "10.0.0.5:8080");
            Type(Entry(1), "7");
            Type(Entry(2), "120");
            Pick(Find<Picker>(), "QR Code");
            Type(Entry(3), "4321");
            Tap("Save");
            Assert.IsType<home>(Screen);

            // Restart keeps stored settings, so the new PIN, the entries and the picker choice
            // must all come back.
            Restart();
            Tab("About");
            Tap("Settings");
            Type(Entry("Password"), "4321");
            Tap("OK");
            Assert.Equal(new[] { "10.0.0.5:8080", "7", "120", "4321" }, All<Entry>().Select(e => e.Text));
            Assert.Equal("QR Code", Find<Picker>().SelectedItem);
        }

        [Fact]
        public void Encrypt_GivesProtocolVectors_AndDecryptReversesServer()
        {
            Start();
            // These are fixed vectors, so any change to how Encrypt works shows up here as a
            // mismatch.
            Assert.Equal("C4085C20189888966764E31E8C997196C4085C20189888966764E31E8C997196", App.Encrypt(""));
            Assert.Equal("64D78464EB71190DA050AD214D95F2E3C4085C20189888966764E31E8C997196", App.Encrypt("abc"));
            Assert.Equal("3EEACA1B50E626FAC3F380CCFBBEA750C4085C20189888966764E31E8C997196", App.Encrypt("OK"));
            Assert.Equal("BD096FD5F000FF78008C7EA38DC7ECA51ABF7755043990B12BB615880EED178F", App.Encrypt("2024-03-05 00:00:00"));
            string reply = GPSService.Crypto.Encrypt(";;;1025;;;Acme Care;;;");
            Assert.Equal("E41C6C579A571E7DE1355EEC529CB9F29E0C5904C070241E6F81B195E5ECC46B", reply);
            // Text encrypted with the service's Crypto must decrypt back to the same text,
            // including non-ASCII characters. Decrypt pads with NUL characters, so they are
            // trimmed before comparing.
            Assert.Equal(";;;1025;;;Acme Care;;;", App.mp.Decrypt(reply).TrimEnd('\0'));
            Assert.Equal("Zoë’s café", App.mp.Decrypt(GPSService.Crypto.Encrypt("Zoë’s café")).TrimEnd('\0'));
        }
    }
}
