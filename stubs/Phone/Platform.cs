// Stand-in for the phone (the Android host and its renderers): the Xamarin.Forms platform services,
// the main thread, Properties kept in a file, the dialogs, camera, GPS and permission prompt, and the
// page Appearing/Disappearing and layout that renderers would drive. The console (Program.cs) and
// the tests both use it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>The phone: set up before the app, then start the real App over a data folder.</summary>
    public sealed class Platform : IPlatformServices, IDisposable
    {
        public static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);
        public static string Locale = "en-GB";
        public readonly MainThread Ui = new MainThread();
        public readonly string DataDir;
        /// <summary>Open alerts, action sheets, prompts, camera and permission requests, oldest first.</summary>
        public readonly List<Dialog> Dialogs = new List<Dialog>();
        public readonly List<Uri> OpenedUris = new List<Uri>();
        public HomeCareLogger.App App { get; private set; }
        public bool QuitRequested { get; private set; }
        /// <summary>Raised when a dialog opens or the popup stack changes.</summary>
        public event Action Changed;

        readonly List<Timer> _timers = new List<Timer>();
        List<Page> _shown = new List<Page>();
        bool _disposed;

        public Platform(string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            // The phone's locale: a UK phone (the app parses its dd/MM/yy dates with the device culture).
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture =
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(Locale);
            Ui.Bind();
            Device.PlatformServices = this;
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(DataDir));
            Ticker.SetDefault(new PhoneTicker(Ui));
            Ui.AfterWork += Reconcile;

            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (p, a) =>
                Open(new Dialog("alert", a.Title, a.Message, new[] { a.Accept, a.Cancel }, s =>
                {
                    if (Eq(s, a.Accept)) a.SetResult(true);
                    else if (Eq(s, a.Cancel)) a.SetResult(false);
                    else return false;
                    return true;
                })));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (p, a) =>
            {
                var buttons = (a.Buttons ?? Enumerable.Empty<string>()).Append(a.Destruction).Append(a.Cancel).ToArray();
                Open(new Dialog("sheet", a.Title, null, buttons, s =>
                {
                    string b = buttons.FirstOrDefault(x => Eq(s, x));
                    if (b == null) return false;
                    a.SetResult(b);
                    return true;
                }));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt", (p, a) =>
                Open(new Dialog("prompt", a.Title, a.Message, new[] { a.Accept, a.Cancel }, s =>
                {
                    a.SetResult(Eq(s, a.Cancel) ? null : s);
                    return true;
                })));

            ZXing.Mobile.MobileBarcodeScanner.Camera = () =>
            {
                var tcs = new TaskCompletionSource<string>();
                Open(new Dialog("camera", "Camera", "type the code or cancel", new[] { "cancel" }, s =>
                {
                    tcs.SetResult(Eq(s, "cancel") ? null : s);
                    return true;
                }));
                return tcs.Task;
            };
            Plugin.Permissions.CrossPermissions.Prompt = perm =>
            {
                var tcs = new TaskCompletionSource<bool>();
                Open(new Dialog("permission", "Permission", "Allow access to " + perm + "?", new[] { "allow", "deny" }, s =>
                {
                    if (!Eq(s, "allow") && !Eq(s, "deny")) return false;
                    tcs.SetResult(Eq(s, "allow"));
                    return true;
                }));
                return tcs.Task;
            };
            // The OS remembers permission answers across runs of the app.
            Plugin.Permissions.CrossPermissions.Answers.Clear();
            if (File.Exists(PermissionsFile))
                foreach (string[] kv in File.ReadAllLines(PermissionsFile).Select(l => l.Split('=')))
                    Plugin.Permissions.CrossPermissions.Answers[Enum.Parse<Plugin.Permissions.Abstractions.Permission>(kv[0])] =
                        Enum.Parse<Plugin.Permissions.Abstractions.PermissionStatus>(kv[1]);
            Plugin.Geolocator.GeolocatorImplementation.Current = null;
            NavigationExtension.PopupStackChanged += OnPopupStackChanged;
        }

        /// <summary>Creates the real app (the activity's LoadApplication) and starts it.</summary>
        public HomeCareLogger.App StartApp()
        {
            Ui.Bind();
            App = new HomeCareLogger.App();
            App.DescendantAdded += (s, e) => Enable(e.Element);
            Enable(App);
            App.SendStart();
            Reconcile();
            Ui.RunPending();
            return App;
        }

        /// <summary>One user input: the activity's user-interaction hook, the action, then the work it posted.</summary>
        public void Input(Action action)
        {
            Ui.Bind();
            HomeCareLogger.Views.home.ip?.ActivityOccurred();
            action();
            Reconcile();
            Ui.RunPending();
        }

        /// <summary>The GPS fix, taken now.</summary>
        public void SetGps(double latitude, double longitude) =>
            Plugin.Geolocator.GeolocatorImplementation.Current = new Plugin.Geolocator.Abstractions.Position
            { Latitude = latitude, Longitude = longitude, Timestamp = DateTimeOffset.Now };

        /// <summary>The app goes to the background (the activity's OnPause): OnSleep and Properties saved.</summary>
        public void Sleep()
        {
            Ui.Bind();
            App?.SendSleep();
            Ui.RunPending();
            File.WriteAllLines(PermissionsFile, Plugin.Permissions.CrossPermissions.Answers.Select(a => a.Key + "=" + a.Value));
        }

        string PermissionsFile => Path.Combine(DataDir, "permissions.txt");

        /// <summary>The page on top: the last popup, else the top modal, else the current tab's navigation top.</summary>
        public Page TopPage => NavigationExtension.PopupStack.LastOrDefault() ?? (Page)VisibleChain().LastOrDefault();

        /// <summary>The hardware back button.</summary>
        public bool Back()
        {
            if (NavigationExtension.PopupStack.Count > 0)
            {
                if (!NavigationExtension.PopupStack.Last().SendBackButtonPressed())
                    App.MainPage.Navigation.PopAllPopupAsync();
                return true;
            }
            IReadOnlyList<Page> modals = App.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    App.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return App.MainPage.SendBackButtonPressed();
        }

        /// <summary>Pumps until no work has run for quietMs and no busy spinner shows, or until max.</summary>
        public bool WaitQuiet(TimeSpan max, int quietMs = 400)
        {
            DateTime end = DateTime.UtcNow + max, quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (Ui.RunPending() || Busy()) quietSince = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs) return true;
                Ui.WaitForWork(TimeSpan.FromMilliseconds(50));
            }
            return false;
        }

        bool Busy() => TopPage is Page p && Screen.Walk(p).Any(v => v is ActivityIndicator a && a.IsRunning);

        void Open(Dialog d)
        {
            d.Owner = this;
            Dialogs.Add(d);
            Changed?.Invoke();
        }

        internal void Close(Dialog d)
        {
            Dialogs.Remove(d);
            Changed?.Invoke();
        }

        static bool Eq(string a, string b) => b != null && string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);

        void OnPopupStackChanged()
        {
            Reconcile();
            Changed?.Invoke();
        }

        public IEnumerable<Page> VisibleChain()
        {
            if (App?.MainPage == null) yield break;
            IReadOnlyList<Page> modals = App.MainPage.Navigation.ModalStack;
            Page p = modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
            while (p != null)
            {
                yield return p;
                // A NavigationPage shows the top of its stack (as its renderer does), even where
                // CurrentPage lags, e.g. after a push from the root page's constructor.
                p = p is NavigationPage np ? np.Navigation.NavigationStack.LastOrDefault() ?? np.CurrentPage
                    : p is IPageContainer<Page> c ? c.CurrentPage : p is FlyoutPage f ? f.Detail : null;
            }
        }

        /// <summary>What renderers do as pages come and go: enable, lay out, Disappearing then Appearing.</summary>
        public void Reconcile()
        {
            if (App == null || _disposed) return;
            List<Page> now = VisibleChain().Concat(NavigationExtension.PopupStack).ToList();
            foreach (Page old in _shown)
                if (!now.Contains(old)) old.SendDisappearing();
            foreach (Page p in now)
            {
                if (!p.IsPlatformEnabled) Enable(p);
                if (p.Width != ScreenBounds.Width || p.Height != ScreenBounds.Height) p.Layout(ScreenBounds);
                if (!_shown.Contains(p)) p.SendAppearing();
            }
            _shown = now;
        }

        /// <summary>Marks an element and all below it as rendered (IsPlatformEnabled).</summary>
        public static void Enable(Element e)
        {
            if (e is VisualElement v && !v.IsPlatformEnabled) v.IsPlatformEnabled = true;
            foreach (Element d in e.Descendants())
                if (d is VisualElement dv && !dv.IsPlatformEnabled) dv.IsPlatformEnabled = true;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            lock (_timers) foreach (Timer t in _timers) t.Dispose();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt");
            NavigationExtension.PopupStackChanged -= OnPopupStackChanged;
            NavigationExtension.PopupStack.Clear();
            ZXing.Mobile.MobileBarcodeScanner.Camera = () => Task.FromResult<string>(null);
            Plugin.Permissions.CrossPermissions.Prompt = p => Task.FromResult(false);
            Plugin.Permissions.CrossPermissions.Answers.Clear();
            Plugin.Geolocator.GeolocatorImplementation.Current = null;
            Application.SetCurrentApplication(null);
            Ui.Unbind();
        }

        // ---- IPlatformServices ----
        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != Ui.ThreadId;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, while on Android the theme follows the system dark mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        /// <summary>
        /// Unlike Android, where work posted here runs on its own on the main looper, this only
        /// queues it. It runs only when something pumps Ui through RunPending, RunUntil or
        /// WaitQuiet.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => Ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new PhoneTicker(Ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Any name gives Color.Default in this stub, where Android looks up its named system
        /// colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Only records the URI, while Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => OpenedUris.Add(uri);
        public void QuitApplication() => QuitRequested = true;
        /// <summary>
        /// Returns an empty stream without fetching the URI, while the platform version downloads
        /// it.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        public IIsolatedStorageFile GetUserStoreForApplication() => new Storage(Path.Combine(DataDir, "isolated"));
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>Device.StartTimer on real time; the callback runs on the main thread.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // The callback runs on the main thread, as on Android, but only while Ui is pumped:
            // the Timer just posts to the queue, so if the test does not pump, no tick runs.
            // Dispose stops every timer started here.
            bool stopped = false;
            Timer timer = null;
            timer = new Timer(_ => Ui.Post(__ =>
            {
                if (stopped || _disposed) return;
                if (!callback()) { stopped = true; timer.Dispose(); }
            }, null), null, interval, interval);
            lock (_timers) _timers.Add(timer);
        }

        /// <summary>Android-like font sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Header => 14, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12,
            _ => 14,
        };

        /// <summary>A leaf view measures 8 units a character by 20.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // There is no native text measuring. The width is 8 units a character, at least 40,
            // cut to any finite positive width constraint, and the height is always 20. For
            // example, "Save" gives 4 × 8 = 32, raised to 40, so 40 by 20; 20 characters against a
            // constraint of 100 give 160, cut to 100.
            string text = view switch { Label l => l.Text, Button b => b.Text, Entry e => e.Text ?? e.Placeholder, _ => null } ?? "";
            double w = Math.Max(40, text.Length * 8);
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0) w = Math.Min(w, widthConstraint);
            return new SizeRequest(new Size(w, 20));
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => ScreenBounds.Size;
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PhoneTicker : Ticker
        {
            readonly MainThread _ui;
            Timer _timer;
            public PhoneTicker(MainThread ui) => _ui = ui;
            /// <summary>
            /// Frames are a 16 ms Timer whose signals run only when Ui is pumped, and each passes a
            /// fixed 16 ms step rather than the time actually elapsed.
            /// </summary>
            protected override void EnableTimer() => _timer = new Timer(_ => _ui.Post(__ => SendSignals(16), null), null, 16, 16);
            protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
        }

        class Storage : IIsolatedStorageFile
        {
            readonly string _root;
            public Storage(string root) { _root = root; Directory.CreateDirectory(root); }
            string P(string path) => Path.Combine(_root, path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    /// <summary>An open alert, action sheet, prompt, camera or permission request.</summary>
    public class Dialog
    {
        public readonly string Kind, Title, Message;
        /// <summary>The answers it takes (a prompt takes any text; the camera any code).</summary>
        public readonly string[] Buttons;
        internal Platform Owner;
        readonly Func<string, bool> _resolve;

        public Dialog(string kind, string title, string message, string[] buttons, Func<string, bool> resolve)
        {
            Kind = kind; Title = title; Message = message; _resolve = resolve;
            Buttons = buttons.Where(b => b != null).ToArray();
        }

        /// <summary>Answers with a button's text (or the text typed); false if it is not one of its answers.</summary>
        public bool Answer(string answer)
        {
            if (!_resolve(answer)) return false;
            Owner?.Close(this);
            return true;
        }

        public override string ToString() =>
            Kind.ToUpperInvariant() + " " + Title + (Message != null ? ": " + Message : "") + "  " + string.Join(" ", Buttons.Select(b => "[" + b + "]"));
    }

    /// <summary>The UI thread: work posted to it (await continuations, BeginInvokeOnMainThread, timers) runs when pumped.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
        SynchronizationContext _previous;
        public int ThreadId { get; private set; }
        /// <summary>Runs after each piece of work (the host's reconcile).</summary>
        public event Action AfterWork;

        /// <summary>Makes the calling thread the main thread.</summary>
        public void Bind()
        {
            if (Current != this) _previous = Current;
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        public void Unbind()
        {
            if (Current == this) SetSynchronizationContext(_previous);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue)
            {
                _queue.Enqueue((d, state));
                Monitor.PulseAll(_queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == ThreadId) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs everything queued, including work queued meanwhile. True if anything ran.</summary>
        public bool RunPending()
        {
            bool any = false;
            while (true)
            {
                (SendOrPostCallback d, object state) item;
                lock (_queue)
                {
                    if (_queue.Count == 0) return any;
                    item = _queue.Dequeue();
                }
                any = true;
                item.d(item.state);
                AfterWork?.Invoke();
            }
        }

        /// <summary>Pumps until the condition holds or the time is up.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (condition()) return true;
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return false;
                WaitForWork(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>Blocks until work is queued or the time is up.</summary>
        public void WaitForWork(TimeSpan timeout)
        {
            lock (_queue)
                if (_queue.Count == 0) Monitor.Wait(_queue, timeout);
        }
    }

    /// <summary>Application.Properties in a JSON file in the data folder, each value with its type.</summary>
    public class PropertiesFile : IDeserializer
    {
        public readonly string FilePath;
        public PropertiesFile(string dataDir) => FilePath = Path.Combine(dataDir, "Properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(Load());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Save(properties);
            return Task.CompletedTask;
        }

        public IDictionary<string, object> Load()
        {
            var d = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return d;
            foreach (var p in JsonNode.Parse(File.ReadAllText(FilePath)).AsObject())
            {
                string type = (string)p.Value[0], v = (string)p.Value[1];
                CultureInfo c = CultureInfo.InvariantCulture;
                d[p.Key] = type switch
                {
                    "null" => null, "string" => v, "int" => int.Parse(v, c), "long" => long.Parse(v, c), "double" => double.Parse(v, c),
                    "decimal" => decimal.Parse(v, c), "bool" => bool.Parse(v), "Guid" => Guid.Parse(v),
                    "DateTime" => DateTime.Parse(v, c, DateTimeStyles.RoundtripKind),
                    "DateTimeOffset" => DateTimeOffset.Parse(v, c, DateTimeStyles.RoundtripKind),
                    _ => throw new NotSupportedException("Property type " + type),
                };
            }
            return d;
        }

        public void Save(IDictionary<string, object> properties)
        {
            // Xamarin.Forms keeps Properties in a serialized store file. Here they are JSON, with
            // each key mapped to a [type, value] pair. Only null, string, int, long, double,
            // decimal, bool, Guid, DateTime and DateTimeOffset values are kept. Any other type
            // throws NotSupportedException on save, and an unknown type tag throws on load.
            var o = new JsonObject();
            foreach (var p in properties)
            {
                (string type, string v) = p.Value switch
                {
                    null => ("null", null), string s => ("string", s), int i => ("int", i.ToString(CultureInfo.InvariantCulture)),
                    long l => ("long", l.ToString(CultureInfo.InvariantCulture)), double f => ("double", f.ToString("R", CultureInfo.InvariantCulture)),
                    decimal m => ("decimal", m.ToString(CultureInfo.InvariantCulture)), bool b => ("bool", b.ToString()),
                    Guid g => ("Guid", g.ToString()), DateTime t => ("DateTime", t.ToString("o")), DateTimeOffset t => ("DateTimeOffset", t.ToString("o")),
                    _ => throw new NotSupportedException("Property " + p.Key + " of type " + p.Value?.GetType()),
                };
                o[p.Key] = new JsonArray(type, v);
            }
            File.WriteAllText(FilePath, o.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
