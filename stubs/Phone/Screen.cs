// Stand-in for the phone (the Android renderers): what the screen shows, as numbered items, and the
// touch gestures on them (button click, tap recogniser, list row tap).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace PhoneHost
{
    /// <summary>One numbered thing on the screen.</summary>
    public class ScreenItem
    {
        public int N;
        /// <summary>label, button, entry, editor, switch, picker, date, time, image, row, tap (a tappable container).</summary>
        public string Kind;
        public string Text;
        public Element Element;
        /// <summary>For a list row: its ListView, index and cell.</summary>
        public ListView List;
        public int Row = -1;
        public Cell Cell;

        public override string ToString() => $"{N,3}. {Kind} {Text}";
    }

    public static class Screen
    {
        static readonly ConditionalWeakTable<CollectionView, Tuple<IEnumerable, List<View>>> s_items =
            new ConditionalWeakTable<CollectionView, Tuple<IEnumerable, List<View>>>();

        /// <summary>The visible items of a page, in order, numbered from 1.</summary>
        public static List<ScreenItem> Items(Page page)
        {
            var items = new List<ScreenItem>();
            Visit(page, items, new List<Element>(), false);
            for (int i = 0; i < items.Count; i++) items[i].N = i + 1;
            return items;
        }

        /// <summary>Every visible element of a page, in order.</summary>
        public static List<Element> Walk(Element root)
        {
            var all = new List<Element>();
            Visit(root, new List<ScreenItem>(), all, false);
            return all;
        }

        public static string LabelText(Label l) =>
            l.Text ?? (l.FormattedText == null ? "" : string.Concat(l.FormattedText.Spans.Select(s => s.Text)));

        /// <summary>The tap recogniser for one or two taps, or null.</summary>
        public static TapGestureRecognizer Recognizer(Element e, int taps) =>
            (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired == taps);

        /// <summary>A tap (or double tap) on an item: a button click, a tap recogniser, or a list row tap.</summary>
        public static bool Tap(ScreenItem item, int taps = 1)
        {
            if (taps == 1 && item.Element is Button b) { b.SendClicked(); return true; }
            if (taps == 1 && item.List != null) { item.List.NotifyRowTapped(item.Row, item.Cell); return true; }
            TapGestureRecognizer g = Recognizer(item.Element, taps);
            g?.SendTapped((View)item.Element);
            return g != null;
        }

        static string Taps(Element e) => (Recognizer(e, 1) != null ? " [tap]" : "") + (Recognizer(e, 2) != null ? " [tap2]" : "");

        static string Texts(Element e) =>
            string.Join(" | ", new[] { e }.Concat(e.Descendants()).OfType<Label>().Select(LabelText).Where(t => t != ""));

        static void Visit(Element e, List<ScreenItem> items, List<Element> all, bool inRow)
        {
            // Invisible elements and their children are skipped, but size, position and clipping
            // are never checked, so items laid out or scrolled off screen are still listed.
            if (e == null || e is VisualElement ve && !ve.IsVisible) return;
            all.Add(e);
            void Add(string kind, string text) => items.Add(new ScreenItem { Kind = kind, Text = text, Element = e });
            string off = e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case ContentPage cp:
                    Visit(cp.Content, items, all, inRow);
                    return;
                case Label l:
                    if (!inRow || Taps(l) != "") Add("label", "\"" + LabelText(l) + "\"" + Taps(l));
                    return;
                case Button b:
                    Add("button", "[" + (string.IsNullOrEmpty(b.Text) ? (b.ImageSource as FileImageSource)?.File : b.Text) + "]" + off);
                    return;
                case Entry en:
                    Add("entry", (en.Placeholder != null ? "(" + en.Placeholder + ") " : "") +
                        (en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text) + off);
                    return;
                case Editor ed:
                    Add("editor", ed.Text + off);
                    return;
                case Switch sw:
                    Add("switch", (sw.IsToggled ? "on" : "off") + off);
                    return;
                case Picker pk:
                    string sel = pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : "";
                    string opts = string.Join(" | ", pk.Items.Take(8)) + (pk.Items.Count > 8 ? " | ...(" + pk.Items.Count + ")" : "");
                    Add("picker", (pk.Title != null ? "(" + pk.Title + ") " : "") + sel + "  {" + opts + "}" + off);
                    return;
                case DatePicker dp:
                    Add("date", dp.Date.ToString("dd/MM/yyyy") + off);
                    return;
                case TimePicker tp:
                    Add("time", DateTime.Today.Add(tp.Time).ToString("HH:mm") + off);
                    return;
                case ListView lv:
                    // Every templated cell is listed, not only rows that would fit on screen,
                    // unlike the Android ListView, which builds rows as they scroll into view.
                    for (int i = 0; i < lv.TemplatedItems.Count; i++)
                    {
                        Cell cell = lv.TemplatedItems[i];
                        Platform.Enable(cell);
                        string text = cell switch
                        {
                            TextCell tc => tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " | " + tc.Detail),
                            SwitchCell sc => sc.Text + " | " + (sc.On ? "on" : "off"),
                            ViewCell vc => Texts(vc.View),
                            _ => cell.ToString(),
                        };
                        items.Add(new ScreenItem { Kind = "row", Text = text, Element = lv, List = lv, Row = i, Cell = cell });
                        if (cell is ViewCell vcell) Visit(vcell.View, items, all, true);
                    }
                    return;
                case CollectionView cv:
                    foreach (View item in ItemViews(cv)) Visit(item, items, all, inRow);
                    return;
                case Layout layout:
                    if (Taps(layout) != "") Add("tap", "\"" + Texts(layout) + "\"" + Taps(layout));
                    foreach (Element child in ((ILayoutController)layout).Children)
                        Visit(child, items, all, inRow || Taps(layout) != "");
                    return;
                case Image img:
                    // A tappable image's colour is all the body map shows of an area's state.
                    if (Taps(img) != "") Add("image", (img.Source as FileImageSource)?.File + (img.BackgroundColor == Color.Default ? "" : " " + img.BackgroundColor.ToHex()) + Taps(img));
                    return;
                case View other:
                    if (Taps(other) != "") Add("tap", other.GetType().Name + Taps(other));
                    return;
            }
        }

        /// <summary>A CollectionView's items, built from its template as its renderer would.</summary>
        static List<View> ItemViews(CollectionView cv)
        {
            IEnumerable source = cv.ItemsSource;
            List<object> data = source?.Cast<object>().ToList() ?? new List<object>();
            if (s_items.TryGetValue(cv, out var cached) && cached.Item1 == source && cached.Item2.Count == data.Count)
                return cached.Item2;
            // A view is built for each item at once, where the Android renderer creates and
            // recycles views only for items in view. The views are kept while the source object
            // and its count stay the same, so replacing an item in place reuses the old views.
            var views = new List<View>();
            foreach (object item in data)
            {
                DataTemplate t = cv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, cv) : cv.ItemTemplate;
                View view = t?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = cv;
                Platform.Enable(view);
                views.Add(view);
            }
            s_items.AddOrUpdate(cv, Tuple.Create(source, views));
            return views;
        }

        /// <summary>A tab's title, or its page's name when it has none.</summary>
        public static string TabName(Page tab) => string.IsNullOrEmpty(tab.Title) ? tab.GetType().Name : tab.Title;

        /// <summary>The screen as text: page title, tabs, numbered items, and the dialog waiting for an answer.</summary>
        public static string Render(Platform phone)
        {
            var sb = new StringBuilder();
            Page page = phone.TopPage;
            if (page == null) return "(no page)\n";
            sb.Append("== ").Append(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title).Append(" ==\n");
            if (NavigationExtension.PopupStack.Count == 0)
                foreach (TabbedPage tabs in phone.VisibleChain().OfType<TabbedPage>())
                    sb.Append("tabs: ").Append(string.Join("  ", tabs.Children.Select(c => c == tabs.CurrentPage ? "<" + TabName(c) + ">" : TabName(c)))).Append('\n');
            foreach (ScreenItem item in Items(page)) sb.Append(item).Append('\n');
            if (phone.Dialogs.Count > 0)
                sb.Append(">> ").Append(phone.Dialogs[0]).Append(phone.Dialogs.Count > 1 ? "  (+" + (phone.Dialogs.Count - 1) + " more)" : "").Append('\n');
            return sb.ToString();
        }
    }
}
