// Stand-in for the phone (the Android host and its renderers), console side: starts the real app
// over a data folder, prints the screen as text and takes one typed command a line.
// Usage: dotnet run --project stubs/Phone -- [--data DIR]
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace PhoneHost
{
    public static class Program
    {
        const string Help = "commands: tap N | tap2 N | type N text | enter N | pick N item | toggle N | date N dd/MM/yyyy | " +
                            "time N HH:mm | back | tab NAME | wait | gps LAT LON | help | quit;  an open alert/sheet: type its button";

        static Platform s_phone;
        static bool s_quit;
        static string s_last;

        public static int Main(string[] args)
        {
            string data = "phone-data";
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data") data = args[i + 1];

            s_phone = new Platform(data);
            s_phone.StartApp();
            s_phone.WaitQuiet(TimeSpan.FromSeconds(10));
            Console.WriteLine("Phone stand-in, data folder " + s_phone.DataDir + ". " + Help);
            Print();

            var lineDone = new AutoResetEvent(false);
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string l = line;
                    s_phone.Ui.Post(_ => { try { OnLine(l); } finally { lineDone.Set(); } }, null);
                    lineDone.WaitOne();
                    if (s_quit) return;
                }
                s_phone.Ui.Post(_ => s_quit = true, null);
            }) { IsBackground = true };
            reader.Start();

            while (!s_quit)
            {
                try
                {
                    if (!s_phone.Ui.RunPending())
                    {
                        if (Screen.Render(s_phone) != s_last) Print();
                        s_phone.Ui.WaitForWork(TimeSpan.FromMilliseconds(200));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!! the app threw: " + ex);
                }
            }
            s_phone.Sleep();
            s_phone.Dispose();
            return 0;
        }

        static void Print()
        {
            s_last = Screen.Render(s_phone);
            Console.Write("\n" + s_last);
        }

        static void OnLine(string line)
        {
            line = line.Trim();
            if (line == "") return;
            Console.WriteLine("> " + line);
            string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string cmd = w[0].ToLowerInvariant();
            try
            {
                if (cmd == "quit") { s_quit = true; return; }
                if (cmd == "help") { Console.WriteLine(Help); return; }
                if (cmd == "wait") { s_phone.WaitQuiet(TimeSpan.FromSeconds(30), 1000); Print(); return; }
                if (cmd == "gps" && w.Length == 3)
                {
                    s_phone.SetGps(double.Parse(w[1], CultureInfo.InvariantCulture), double.Parse(w[2], CultureInfo.InvariantCulture));
                    Console.WriteLine("GPS fix " + w[1] + ", " + w[2]);
                    return;
                }
                if (s_phone.Dialogs.Count > 0)
                {
                    Dialog d = s_phone.Dialogs[0];
                    bool ok = false;
                    s_phone.Input(() => ok = d.Answer(line));
                    if (!ok) Console.WriteLine("answer with one of: " + string.Join(", ", d.Buttons));
                }
                else if (cmd == "back")
                {
                    bool handled = true;
                    s_phone.Input(() => handled = s_phone.Back());
                    if (!handled) Console.WriteLine("(nothing to go back to: the app would go to the background)");
                }
                else if (cmd == "tab" && w.Length > 1)
                {
                    string name = line.Substring(4).Trim();
                    // The innermost tabbed page on screen that has a tab of that name.
                    var tabs = s_phone.VisibleChain().OfType<TabbedPage>().LastOrDefault(t => t.Children.Any(c => string.Equals(Screen.TabName(c), name, StringComparison.OrdinalIgnoreCase)));
                    Page tab = tabs?.Children.FirstOrDefault(c => string.Equals(Screen.TabName(c), name, StringComparison.OrdinalIgnoreCase));
                    if (tab == null) Console.WriteLine("no tab " + name);
                    else s_phone.Input(() => tabs.CurrentPage = tab);
                }
                else if (w.Length > 1 && int.TryParse(w[1], out int n))
                {
                    ScreenItem item = Screen.Items(s_phone.TopPage).FirstOrDefault(i => i.N == n);
                    if (item == null) Console.WriteLine("no item " + n);
                    else if (!Act(cmd, item, w.Length > 2 ? w[2] : "")) Console.WriteLine("can't " + cmd + " item " + n + " (" + item.Kind + ")");
                }
                else Console.WriteLine(Help);
            }
            catch (FormatException ex)
            {
                Console.WriteLine(ex.Message);
            }
            s_phone.WaitQuiet(TimeSpan.FromSeconds(10));
            Print();
        }

        static bool Act(string cmd, ScreenItem item, string arg)
        {
            bool ok = true;
            Element e = item.Element;
            switch (cmd)
            {
                case "tap": s_phone.Input(() => ok = Screen.Tap(item)); return ok;
                case "tap2": s_phone.Input(() => ok = Screen.Tap(item, 2)); return ok;
                // The whole text is set in one assignment, so TextChanged fires once with the full
                // value, where typing on a phone keyboard changes Text one keystroke at a time.
                case "type" when e is InputView iv: s_phone.Input(() => iv.Text = arg); return true;
                case "enter" when e is Entry en: s_phone.Input(() => en.SendCompleted()); return true;
                case "toggle" when e is Switch sw: s_phone.Input(() => sw.IsToggled = !sw.IsToggled); return true;
                case "pick" when e is Picker pk:
                    int i = pk.Items.ToList().FindIndex(x => string.Equals(x, arg.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (i >= 0) s_phone.Input(() => pk.SelectedIndex = i);
                    return i >= 0;
                case "date" when e is DatePicker dp:
                    DateTime d = DateTime.ParseExact(arg.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    s_phone.Input(() => dp.Date = d);
                    return true;
                case "time" when e is TimePicker tp:
                    TimeSpan t = DateTime.ParseExact(arg.Trim(), "HH:mm", CultureInfo.InvariantCulture).TimeOfDay;
                    s_phone.Input(() => tp.Time = t);
                    return true;
            }
            return false;
        }
    }
}
