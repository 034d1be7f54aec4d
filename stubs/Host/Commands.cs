// Stands in for the user's fingers on the phone: runs one text command (type, tap, pick, select,
// check, date, back, menu, tab, answer, wait, show) against the screen on the UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenteTo.Host
{
    public sealed class Commands
    {
        /// <summary>
        /// IsFocused has no public setter. On a phone the renderer sets it through this key when
        /// the native control takes focus. Here Focus sets it by hand, so only Type, Pick, Date,
        /// Back and tapping move focus.
        /// </summary>
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public UiThread Ui { get; }
        public Screen Screen { get; }
        public Dialogs Dialogs { get; }

        /// <summary>Hardware back on a popup: set by the app's start when a popup library is used.</summary>
        public Func<bool> PopupBack { get; set; } = () => false;

        /// <summary>The app's own back handling, asked after popups: true when it took the back press.</summary>
        public Func<bool> AppBack { get; set; } = () => false;

        VisualElement _focused;

        public Commands(UiThread ui, Screen screen, Dialogs dialogs)
        {
            Ui = ui;
            Screen = screen;
            Dialogs = dialogs;
        }

        /// <summary>Runs one command line and waits until the UI is idle. Returns an error text, or null.</summary>
        public string Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0)
                return null;
            string verb = words[0].ToLowerInvariant();
            string error;
            if (verb == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Arg(words, 1) ?? "1", CultureInfo.InvariantCulture)));
                error = null;
            }
            else if (verb == "show" || verb == "quit")
                error = null;
            else
            {
                // What is not on the screen yet may still be on its way (a reply being read): the
                // command is tried again a few times before it is refused.
                for (int tries = 0; ; tries++)
                {
                    try { error = Ui.Invoke(() => Run(verb, words)); }
                    catch (Exception ex) { error = ex.GetType().Name + ": " + ex.Message; break; }
                    if (error == null || tries == 4 || !(error.StartsWith("no ") || error.StartsWith("nothing ") || error.EndsWith(" is not shown")))
                        break;
                    Ui.WaitIdle();
                    Thread.Sleep(250);
                }
            }
            Ui.WaitIdle();
            return error;
        }

        static string Arg(List<string> words, int i) => i < words.Count ? words[i] : null;

        string Run(string verb, List<string> words)
        {
            var dialog = Dialogs.Top;
            if (verb == "answer")
                return Dialogs.Reply(string.Join(" ", words.Skip(1)));
            if (dialog != null)
            {
                if (dialog.Buttons.Count > 1)
                    return "a dialog is open: answer it first";
                // A dialog with at most one button gets an empty reply before any other command
                // runs. On a phone such an alert stays open until the user taps it.
                Dialogs.Reply("");
            }
            switch (verb)
            {
                case "type": return Type(Arg(words, 1), string.Join(" ", words.Skip(2)));
                case "tap": return Tap(Arg(words, 1), int.TryParse(Arg(words, 2), out _) ? Arg(words, 2) : null);
                case "pick": return Pick(Arg(words, 1), Arg(words, 2));
                case "select": return Select(Arg(words, 1), Arg(words, 2));
                case "check": return Check(Arg(words, 1));
                case "date": return Date(Arg(words, 1), Arg(words, 2));
                case "back": return Back();
                case "menu": return Menu(string.Join(" ", words.Skip(1)));
                case "tab": return Tab(string.Join(" ", words.Skip(1)));
            }
            return "unknown command: " + verb + " (type, tap, pick, select, check, date, back, menu, tab, answer, wait, show, quit)";
        }

        /// <summary>Splits a line into words; "double quotes" keep spaces.</summary>
        public static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }

        // ----- finding -----

        /// <summary>The visible element with this x:Name on the page in front, or null: a user reaches only what is shown.</summary>
        public Element Find(string name) => Named(name, true);

        /// <summary>The element with this x:Name on the page in front, or null; with shownOnly, only a visible one.</summary>
        public Element Named(string name, bool shownOnly = false)
        {
            var page = Screen.Current;
            if (page == null || name == null)
                return null;
            var shown = shownOnly ? new HashSet<Element>(Screen.Walk(page)) : null;
            return Screen.Names(page).Where(kv => kv.Value == name && (shown == null || shown.Contains(kv.Key))).Select(kv => kv.Key).FirstOrDefault();
        }

        /// <summary>The refusal for a name that finds nothing on the screen: hidden, else unknown.</summary>
        string NotFound(string name, string unknown) => Find(name) == null && Named(name) != null ? name + " is not shown" : unknown;

        /// <summary>The element with this x:Name, else the visible element showing this text (exact, then partial);
        /// with an index, the one of that number (from 0) among the visible elements showing exactly this text.</summary>
        public Element FindByNameOrText(string key, string index = null)
        {
            var found = index == null ? Find(key) : null;
            if (found != null || key == null)
                return found;
            var page = Screen.Current;
            var all = Screen.Walk(page).Concat(page.ToolbarItems).ToList();
            foreach (var p in Screen.Chain())
                all.AddRange(p.ToolbarItems);
            bool Matches(Element e, bool exact)
            {
                var text = Screen.TextOf(e)?.Trim();
                if (string.IsNullOrEmpty(text) || e is Entry || e is Editor)
                    return false;
                return exact ? string.Equals(text, key, StringComparison.OrdinalIgnoreCase) : text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            if (index != null)
                return all.Where(e => Matches(e, true)).ElementAtOrDefault(int.Parse(index, CultureInfo.InvariantCulture));
            return all.FirstOrDefault(e => Matches(e, true) && Screen.IsTappable(e))
                ?? all.FirstOrDefault(e => Matches(e, true))
                ?? all.FirstOrDefault(e => Matches(e, false));
        }

        // ----- actions -----

        void Focus(VisualElement element)
        {
            if (_focused == element)
                return;
            if (_focused != null)
                _focused.SetValue(IsFocusedKey, false);
            _focused = element;
            element?.SetValue(IsFocusedKey, true);
        }

        public string Type(string name, string text)
        {
            var element = Find(name);
            if (!(element is InputView input) && !(element is SearchBar))
                return NotFound(name, "no entry named " + name);
            if (!((VisualElement)element).IsEnabled || (element is InputView i && i.IsReadOnly))
                return name + " is disabled";
            Focus((VisualElement)element);
            // The whole text is set at once, so TextChanged fires once with the full text. Typing
            // on a phone changes Text one key at a time and fires it for each key.
            if (element is InputView view)
                view.Text = text;
            else
                ((SearchBar)element).Text = text;
            return null;
        }

        public string Tap(string key, string index = null)
        {
            var element = FindByNameOrText(key, index);
            if (element == null)
            {
                var nothing = "nothing named or showing \"" + key + "\"";
                return index == null ? NotFound(key, nothing) : nothing;
            }
            if (element is VisualElement ve && !ve.IsEnabled)
                return key + " is disabled";
            Focus(null);
            switch (element)
            {
                case IButtonController button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return null;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    return null;
                case CheckBox _:
                case Switch _:
                case RadioButton _:
                    return Check(element);
                case Entry _:
                case Editor _:
                    Focus((VisualElement)element);
                    return null;
            }
            if (element is Label label && label.FormattedText != null)
                foreach (var span in label.FormattedText.Spans)
                    if ((span.Text ?? "").Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                        {
                            Fire(tap, label);
                            return null;
                        }
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    Fire(tap, view);
                    return null;
                }
                if (e is ViewCell || e is TextCell || e.Parent is ItemsView)
                    return SelectItem(e);
                if (e is IButtonController button)
                {
                    button.SendClicked();
                    return null;
                }
            }
            return key + " cannot be tapped";
        }

        static void Fire(TapGestureRecognizer tap, View view) => tap.SendTapped(view);

        string SelectItem(Element itemElement)
        {
            if (itemElement.Parent is ListView list)
            {
                foreach (var (cell, group, index) in Screen.ListCells(list))
                    if (cell == itemElement)
                    {
                        list.NotifyRowTapped(group, index, cell);
                        return null;
                    }
            }
            if (itemElement.Parent is ItemsView items)
            {
                var all = Screen.ItemsOf(items);
                return SelectIndex(items, all.FindIndex(i => i.View == itemElement));
            }
            return "not an item of a list";
        }

        string SelectIndex(ItemsView items, int index)
        {
            var all = Screen.ItemsOf(items);
            if (index < 0 || index >= all.Count)
                return "no item " + index;
            var item = all[index].Item;
            switch (items)
            {
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Single:
                    selectable.SelectedItem = item;
                    return null;
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Multiple:
                    if (selectable.SelectedItems.Contains(item))
                        selectable.SelectedItems.Remove(item);
                    else
                        selectable.SelectedItems.Add(item);
                    return null;
                case CarouselView carousel:
                    carousel.Position = index;
                    return null;
            }
            var view = all[index].View;
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap == null)
                return "the list does not select and its item has no tap";
            Fire(tap, view);
            return null;
        }

        public string Pick(string name, string index)
        {
            if (!(Find(name) is Picker picker))
                return NotFound(name, "no picker named " + name);
            if (!int.TryParse(index, out int i) || i < -1 || i >= picker.Items.Count)
                return "pick NAME INDEX, INDEX from 0 to " + (picker.Items.Count - 1);
            Focus(picker);
            // The index is set directly, with focus put on and taken off around it. On a phone the
            // picker first opens a choice dialog, and a user cannot choose -1, which clears the
            // selection here.
            picker.SelectedIndex = i;
            Focus(null);
            return null;
        }

        public string Select(string name, string index)
        {
            var element = Find(name);
            if (!int.TryParse(index, out int i))
                return "select LIST INDEX";
            if (element is ListView list)
            {
                var cells = Screen.ListCells(list);
                if (i < 0 || i >= cells.Count)
                    return "no item " + i;
                list.NotifyRowTapped(cells[i].Group, cells[i].Index, cells[i].Cell);
                return null;
            }
            if (element is ItemsView items)
                return SelectIndex(items, i);
            return NotFound(name, "no list named " + name);
        }

        /// <summary>The check box, switch or radio button with this x:Name, or the one of this number (from 0) on the screen.</summary>
        public string Check(string name)
        {
            var element = Find(name) ?? (int.TryParse(name, out int i)
                ? Screen.Walk(Screen.Current).Where(e => e is CheckBox || e is Switch || e is RadioButton).ElementAtOrDefault(i) : null);
            return element == null ? NotFound(name, "no check box, switch or radio button named " + name) : Check(element);
        }

        string Check(Element element)
        {
            switch (element)
            {
                case VisualElement v when !v.IsEnabled: return "disabled";
                case CheckBox box: box.IsChecked = !box.IsChecked; return null;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return null;
                case RadioButton radio: radio.IsChecked = true; return null;
            }
            return "no check box, switch or radio button by that name";
        }

        public string Date(string name, string value)
        {
            if (!(Find(name) is DatePicker picker))
                return NotFound(name, "no date picker named " + name);
            if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return "date NAME YYYY-MM-DD";
            // The date is set directly with focus on and off around it, where a phone opens a
            // calendar dialog for the user to choose from.
            Focus(picker);
            picker.Date = date;
            Focus(null);
            return null;
        }

        /// <summary>The phone's back key: popup, the app's handler, modal page, then the main page's own handling.</summary>
        public string Back()
        {
            Focus(null);
            if (PopupBack() || AppBack())
                return null;
            var main = Application.Current?.MainPage;
            if (main == null)
                return "no page";
            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return null;
            }
            if (!main.SendBackButtonPressed())
                Console.WriteLine("[back leaves the app: it goes to the background]");
            return null;
        }

        public string Menu(string title)
        {
            var shell = Screen.Chain().OfType<Shell>().FirstOrDefault();
            if (shell == null)
                return "no flyout menu on this screen";
            var entries = ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g).ToList();
            string TitleOf(Element e) => (e as BaseShellItem)?.Title ?? (e as MenuItem)?.Text;
            if (string.IsNullOrEmpty(title))
            {
                Console.WriteLine("menu: " + string.Join(" | ", entries.Select(TitleOf)));
                return null;
            }
            var entry = entries.FirstOrDefault(e => string.Equals(TitleOf(e), title, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                return "menu has: " + string.Join(", ", entries.Select(TitleOf));
            ((IShellController)shell).OnFlyoutItemSelected(entry);
            return null;
        }

        public string Tab(string title)
        {
            bool Is(string t) => string.Equals(t, title, StringComparison.OrdinalIgnoreCase);
            foreach (var page in Enumerable.Reverse(Screen.Chain()))
            {
                if (page is MultiPage<Page> multi && multi.Children.FirstOrDefault(c => Is(c.Title)) is Page child)
                {
                    multi.CurrentPage = child;
                    return null;
                }
                if (page is Shell shell && shell.CurrentItem != null)
                {
                    if (shell.CurrentItem.CurrentItem?.Items.FirstOrDefault(c => Is(c.Title)) is ShellContent content)
                    {
                        shell.CurrentItem.CurrentItem.CurrentItem = content;
                        return null;
                    }
                    if (shell.CurrentItem.Items.FirstOrDefault(s => Is(s.Title)) is ShellSection section)
                    {
                        shell.CurrentItem.CurrentItem = section;
                        return null;
                    }
                }
            }
            return "no tab " + title;
        }
    }
}
