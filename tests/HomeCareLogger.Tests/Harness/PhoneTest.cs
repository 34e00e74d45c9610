// Test harness: each test gets the office-server stand-in on a free 127.0.0.1 port over a fresh
// database, a fresh phone data folder, reset Forms and app static state, the phone platform stand-in
// (stubs/Phone) and the real App, and drives the real pages through short helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using PhoneHost;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HomeCareLogger.Tests.Harness
{
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>The server stand-in's address as the app's IP Address setting holds it ("127.0.0.1:port").</summary>
        protected readonly string Server;
        protected readonly string DataDir;
        protected Platform Phone { get; private set; }
        readonly string _temp;
        readonly WebApplication _server;

        protected PhoneTest()
        {
            _temp = Path.Combine(Path.GetTempPath(), "hcl-test-" + Guid.NewGuid().ToString("N"));
            DataDir = Path.Combine(_temp, "phone");
            Directory.CreateDirectory(DataDir);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Server = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = GPSService.Server.Build("http://" + Server, Path.Combine(_temp, "gpsservice.db"));
            Task.Run(() => _server.StartAsync()).Wait();
        }

        /// <summary>Starts the phone. Properties are written first (the App reads them in its
        /// constructor): IPAddress = Server unless withServer is false, plus any given.</summary>
        protected void Start(bool withServer = true, IDictionary<string, object> properties = null)
        {
            var file = new PropertiesFile(DataDir);
            IDictionary<string, object> props = file.Load();
            if (withServer) props["IPAddress"] = Server;
            foreach (var p in properties ?? new Dictionary<string, object>()) props[p.Key] = p.Value;
            file.Save(props);
            Boot();
        }

        /// <summary>The app goes to the background (Properties saved) and a new phone starts it over the same data folder.</summary>
        protected void Restart()
        {
            Phone.Sleep();
            Phone.Dispose();
            Boot();
        }

        void Boot()
        {
            ResetStatics();
            Phone = new Platform(DataDir);
            Phone.StartApp();
            Pump();
        }

        /// <summary>Static fields of the app's classes back to their first values, as in a new process:
        /// strings and values as first read, a fresh instance where a list or the like was made.</summary>
        static void ResetStatics()
        {
            Type waiter = typeof(Views.Waiter);
            waiter.GetField("m_bStarted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            if (s_first == null)
            {
                s_first = new Dictionary<FieldInfo, object>();
                foreach (Type t in typeof(App).Assembly.GetTypes().Where(t => !t.IsDefined(typeof(CompilerGeneratedAttribute)) && !t.ContainsGenericParameters))
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly && !(t == waiter && f.Name == "m_bRunning") && !f.IsDefined(typeof(CompilerGeneratedAttribute)))
                            s_first[f] = f.GetValue(null);
            }
            foreach (var (f, first) in s_first)
                f.SetValue(null, first == null || first is string || f.FieldType.IsValueType ? first : Activator.CreateInstance(first.GetType()));
        }
        static Dictionary<FieldInfo, object> s_first;

        // ---- the screen ----
        /// <summary>The top page: popup, modal, or the current tab's navigation top.</summary>
        protected Page Screen => Phone.TopPage;
        protected List<ScreenItem> Items => PhoneHost.Screen.Items(Screen);
        protected string ScreenText => PhoneHost.Screen.Render(Phone);
        /// <summary>True if a visible item's text contains the text.</summary>
        protected bool Shows(string text) => Items.Any(i => i.Text.Contains(text));

        /// <summary>The first visible element of a type on the top page that matches.</summary>
        protected T Find<T>(Func<T, bool> match = null) where T : Element =>
            All<T>().FirstOrDefault(e => match == null || match(e)) ?? throw new Xunit.Sdk.XunitException("Not on screen: " + typeof(T).Name + "\n" + ScreenText);
        protected List<T> All<T>() where T : Element => PhoneHost.Screen.Walk(Screen).OfType<T>().ToList();
        protected Button Button(string text) => Find<Button>(b => b.Text == text);
        protected Entry Entry(string placeholder) => Find<Entry>(e => e.Placeholder == placeholder);
        /// <summary>The n-th visible Entry (from 0).</summary>
        protected Entry Entry(int n) => All<Entry>().ElementAtOrDefault(n) ?? throw new Xunit.Sdk.XunitException("No entry " + n + "\n" + ScreenText);
        protected Label Label(string contains) => Find<Label>(l => PhoneHost.Screen.LabelText(l).Contains(contains));

        // ---- input (each one is a user action: activity hook, action, then the work it posted) ----
        protected void Input(Action action) => Phone.Input(action);
        protected void Tap(string buttonText) => Tap(Button(buttonText));
        /// <summary>A button click, or the view's single-tap recogniser.</summary>
        protected void Tap(View view, int taps = 1) => Input(() =>
        {
            if (taps == 1 && view is Button b) b.SendClicked();
            else (PhoneHost.Screen.Recognizer(view, taps) ?? throw new Xunit.Sdk.XunitException("No " + taps + "-tap recogniser on " + view)).SendTapped(view);
        });
        protected void DoubleTap(View view) => Tap(view, 2);
        /// <summary>Taps the first list row whose text contains the text.</summary>
        protected void TapRow(string contains)
        {
            ScreenItem row = Items.FirstOrDefault(i => i.Kind == "row" && i.Text.Contains(contains)) ?? throw new Xunit.Sdk.XunitException("No row " + contains + "\n" + ScreenText);
            Input(() => PhoneHost.Screen.Tap(row));
        }
        protected void Type(InputView view, string text) => Input(() => view.Text = text);
        protected void Enter(Entry entry) => Input(() => entry.SendCompleted());
        protected void Pick(Picker picker, string item)
        {
            int i = picker.Items.IndexOf(item);
            Assert.True(i >= 0, "No item " + item + " in " + string.Join(", ", picker.Items));
            Input(() => picker.SelectedIndex = i);
        }
        protected void Toggle(Switch s) => Input(() => s.IsToggled = !s.IsToggled);
        protected void SetDate(DatePicker picker, DateTime date) => Input(() => picker.Date = date);
        protected void Back() => Input(() => Phone.Back());
        protected void Tab(string title)
        {
            var tabs = (TabbedPage)Phone.App.MainPage;
            Input(() => tabs.CurrentPage = tabs.Children.First(c => c.Title == title));
        }
        protected void SetGps(double latitude, double longitude) => Phone.SetGps(latitude, longitude);

        /// <summary>The app's server address, as settings.xaml.cs saves it.</summary>
        protected void SetServer(string address)
        {
            App.mp.m_szServer = address;
            Application.Current.Properties["IPAddress"] = address;
        }

        // ---- waiting and dialogs ----
        /// <summary>Lets pending work (server replies, continuations) finish.</summary>
        protected void Pump() => Phone.WaitQuiet(TimeSpan.FromSeconds(10));

        protected void WaitUntil(Func<bool> condition, double seconds = 10)
        {
            if (!Phone.Ui.RunUntil(condition, TimeSpan.FromSeconds(seconds)))
                throw new Xunit.Sdk.XunitException("Timed out waiting\n" + ScreenText);
        }

        /// <summary>The oldest open alert, sheet, prompt, camera or permission request, waiting for it.</summary>
        protected Dialog NextAlert(double seconds = 10)
        {
            WaitUntil(() => Phone.Dialogs.Count > 0, seconds);
            return Phone.Dialogs[0];
        }

        /// <summary>Answers the next dialog with a button's text (or the text typed into a prompt or camera).</summary>
        protected void Answer(string button)
        {
            Dialog d = NextAlert();
            bool ok = false;
            Input(() => ok = d.Answer(button));
            Assert.True(ok, "No answer " + button + " in " + d);
        }

        /// <summary>Checks the next alert's title and message and answers it with its first button.</summary>
        protected void ExpectAlert(string title, string message)
        {
            Dialog d = NextAlert();
            Assert.Equal(title, d.Title);
            Assert.Equal(message, d.Message);
            Answer(d.Buttons[0]);
        }

        public void Dispose()
        {
            Phone?.Dispose();
            Task.Run(async () => { await _server.StopAsync(); await _server.DisposeAsync(); }).Wait();
            try { Directory.Delete(_temp, true); } catch (IOException) { }
        }
    }
}
