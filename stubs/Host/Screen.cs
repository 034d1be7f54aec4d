// Stands in for the phone's screen: finds what a user would see (top popup, modal, Shell item,
// tab, navigation top), tells pages when they appear and disappear as a phone's renderers do,
// and writes the visible elements as text, each with its x:Name where it has one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenteTo.Host
{
    public sealed class Screen
    {
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        List<Page> _shown = new List<Page>();
        Dictionary<Element, string> _names = new Dictionary<Element, string>();

        /// <summary>The popup stack (top last); set by the app's start when a popup library is used.</summary>
        public Func<IReadOnlyList<Page>> Popups { get; set; } = () => Array.Empty<Page>();

        /// <summary>Text for views of other libraries (a map, a calendar); null leaves the view to the usual lines.</summary>
        public Func<Element, string, string> Describer { get; set; } = (element, name) => null;

        /// <summary>The pages shown, outermost first: root (or modal) container down to the page in front.</summary>
        public static List<Page> Chain()
        {
            var chain = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main == null)
                return chain;
            var modals = main.Navigation.ModalStack;
            AddPage(chain, modals.Count > 0 ? modals[modals.Count - 1] : main);
            return chain;
        }

        static void AddPage(List<Page> chain, Page page)
        {
            chain.Add(page);
            Page inner = null;
            switch (page)
            {
                case Shell shell:
                    var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
                    if (content != null)
                        ((IShellContentController)content).GetOrCreateContent();
                    // GetOrCreateContent makes the page of the current Shell content before
                    // CurrentPage is read. On a phone the Shell renderer does this when it shows
                    // the section.
                    inner = shell.CurrentPage;
                    break;
                case NavigationPage navigation:
                    inner = navigation.CurrentPage;
                    break;
                case FlyoutPage flyout:
                    // With the flyout presented, only the flyout is in the chain, so SyncAppearing
                    // sends Disappearing to the detail when the flyout opens. A phone keeps the
                    // detail appeared under an open flyout.
                    inner = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                    break;
                case IPageContainer<Page> container:
                    inner = container.CurrentPage;
                    break;
            }
            if (inner != null && inner != page)
                AddPage(chain, inner);
        }

        /// <summary>The page in front: the top popup, else the innermost shown page.</summary>
        public Page Current => Popups().LastOrDefault() ?? Chain().LastOrDefault();

        /// <summary>
        /// Sends Disappearing to pages no longer shown and Appearing to pages now shown, and marks
        /// shown pages as on the platform (so their alerts are delivered). Runs on the UI thread.
        /// </summary>
        public void SyncAppearing()
        {
            foreach (var popup in Popups())
                if (!popup.IsPlatformEnabled)
                    popup.IsPlatformEnabled = true;
            // Appearing handlers may change what is shown (a push or a tab switch), so the chain
            // is read again each round. This runs for at most 10 rounds; after the tenth, the last
            // chain stays recorded even if it still differs.
            for (int round = 0; round < 10; round++)
            {
                var chain = Chain();
                if (chain.SequenceEqual(_shown))
                    return;
                var old = _shown;
                _shown = chain;
                foreach (var page in Enumerable.Reverse(old))
                    if (!chain.Contains(page))
                        page.SendDisappearing();
                foreach (var page in chain)
                {
                    if (!page.IsPlatformEnabled)
                        page.IsPlatformEnabled = true;
                    if (!old.Contains(page))
                        page.SendAppearing();
                }
            }
        }

        // ----- names -----

        /// <summary>Names of the elements on a page: x:Name fields and name scopes.</summary>
        public Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            foreach (var e in Walk(root, false))
                CollectNames(e, names);
            for (var parent = root.Parent; parent != null; parent = parent.Parent)
                CollectNames(parent, names);
            return names;
        }

        static void CollectNames(Element e, Dictionary<Element, string> names)
        {
            if (NameScope.GetNameScope(e) is NameScope scope)
            {
                var field = typeof(NameScope).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance);
                if (field?.GetValue(scope) is IDictionary dict)
                    foreach (DictionaryEntry entry in dict)
                        if (entry.Value is Element named && !names.ContainsKey(named))
                            names[named] = (string)entry.Key;
            }
            for (var type = e.GetType(); type != null && !type.Assembly.FullName.StartsWith("Xamarin.Forms"); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(e) is Element value && value != e && !names.ContainsKey(value))
                        names[value] = field.Name;
        }

        // ----- walking the visual tree -----

        /// <summary>Elements under root in screen order; with visibleOnly, hidden ones and their children are left out.</summary>
        public static IEnumerable<Element> Walk(Element root, bool visibleOnly = true)
        {
            // A height or width request of 0 counts as hidden here, as does IsVisible false.
            // Layout sizes are never computed, so a view squeezed to nothing by its layout still
            // counts as shown.
            if (visibleOnly && root is VisualElement ve && (!ve.IsVisible || ve.HeightRequest == 0 || ve.WidthRequest == 0))
                yield break;
            yield return root;
            foreach (var child in Children(root))
                foreach (var e in Walk(child, visibleOnly))
                    yield return e;
        }

        static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case Page page when !(page is ContentPage) && !(e.GetType().Name.EndsWith("PopupPage")):
                    return page.ToolbarItems;
                case ListView list:
                    return Header(list.Header).Concat(ListCells(list).Select(c => (Element)c.Cell)).Concat(Header(list.Footer));
                case ItemsView items:
                    var structured = items as StructuredItemsView;
                    return Header(structured?.Header).Concat(ItemsOf(items).Select(i => (Element)i.View)).Concat(Header(structured?.Footer));
                case Picker _:
                case Label _:
                    return Enumerable.Empty<Element>();
            }
            var children = ((IElementController)e).LogicalChildren.ToList();
            if (e is Page p)
                children.InsertRange(0, p.ToolbarItems);
            if (e is ViewCell cell && cell.View != null && !children.Contains(cell.View))
                children.Add(cell.View);
            return children;
        }

        static IEnumerable<Element> Header(object header) => header is Element e ? new[] { e } : Enumerable.Empty<Element>();

        /// <summary>The cells of a list, made from its template as the phone's list would make them.</summary>
        public static List<(Cell Cell, int Group, int Index)> ListCells(ListView list)
        {
            var result = new List<(Cell, int, int)>();
            // TemplatedItems gives a cell for every row, so every row is listed and walked. A
            // phone's list makes cells only for rows in view.
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    for (int i = 0; i < group.Count; i++)
                        result.Add((group[i], g, i));
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                    result.Add((items[i], 0, i));
            }
            return result;
        }

        /// <summary>The items of a CollectionView/CarouselView with a view made from its template for each.</summary>
        public static List<(object Item, View View)> ItemsOf(ItemsView items)
        {
            var result = new List<(object, View)>();
            // A view is made for every item at once and kept per item for the life of the
            // ItemsView. So every item counts as on screen here, where a phone's CollectionView or
            // CarouselView makes views only for items in view and reuses them.
            var views = ItemViews.GetOrCreateValue(items);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items is GroupableItemsView groupable && groupable.IsGrouped)
                source = source.SelectMany(g => g is IEnumerable inner ? inner.Cast<object>() : new[] { g }).ToList();
            foreach (var item in source)
            {
                if (item == null)
                    continue;
                if (!views.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate.SelectDataTemplate(item, items);
                    view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    view.Parent = items;
                    views[item] = view;
                }
                result.Add((item, view));
            }
            return result;
        }

        // ----- text -----

        public static string TextOf(Element e)
        {
            switch (e)
            {
                case Label label:
                    return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                case Button button: return button.Text;
                case ToolbarItem item: return item.Text;
                case TextCell cell: return cell.Text;
                case Entry entry: return entry.Text;
                case Editor editor: return editor.Text;
                case SearchBar bar: return bar.Text;
                case Span span: return span.Text;
                case RadioButton radio: return radio.Content?.ToString();
                case Image image: return Source(image.Source);
                case ImageButton image: return Source(image.Source);
            }
            return null;
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return null;
                default: return source.GetType().Name;
            }
        }

        public static bool IsTappable(Element e) =>
            e is Button || e is ImageButton || e is ToolbarItem || e is MenuItem
            || (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            || (e is Label label && label.FormattedText != null && label.FormattedText.Spans.Any(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));

        /// <summary>The screen as text: dialog, title, tabs and the visible elements in order.</summary>
        public string Print(Dialog dialog = null)
        {
            var text = new StringBuilder();
            var chain = Chain();
            var popup = Popups().LastOrDefault();
            var page = popup ?? chain.LastOrDefault();
            if (page == null)
                return "(no page)\n";
            var title = page.Title;
            if (string.IsNullOrEmpty(title))
                title = chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
            text.Append("=== ").Append(title).Append(" (").Append(page.GetType().Name).Append(popup != null ? ", popup" : "")
                .Append(chain.Count > 0 && Application.Current.MainPage.Navigation.ModalStack.Count > 0 ? ", modal" : "").Append(") ===\n");
            foreach (var tabs in TabLines(chain))
                text.Append(tabs).Append('\n');
            var names = Names(page);
            foreach (var p in chain.Take(chain.Count - 1))
                foreach (var item in p.ToolbarItems)
                    text.Append("  [toolbar] ").Append(item.Text).Append('\n');
            Describe(page, 1, names, text);
            if (dialog != null)
                text.Append(dialog).Append('\n');
            return text.ToString();
        }

        static IEnumerable<string> TabLines(List<Page> chain)
        {
            foreach (var page in chain)
            {
                if (page is Shell shell && shell.CurrentItem != null && shell.CurrentItem.Items.Count > 1)
                    yield return "tabs: " + string.Join(" | ", shell.CurrentItem.Items.Select(s => (s == shell.CurrentItem.CurrentItem ? "*" : "") + s.Title));
                if (page is Shell sh && sh.CurrentItem?.CurrentItem?.Items.Count > 1)
                    yield return "top tabs: " + string.Join(" | ", sh.CurrentItem.CurrentItem.Items.Select(c => (c == sh.CurrentItem.CurrentItem.CurrentItem ? "*" : "") + c.Title));
                if (page is MultiPage<Page> multi)
                    yield return "tabs: " + string.Join(" | ", multi.Children.Select(c => (c == multi.CurrentPage ? "*" : "") + c.Title));
            }
        }

        void Describe(Element e, int depth, Dictionary<Element, string> names, StringBuilder text)
        {
            if (e is VisualElement ve && (!ve.IsVisible || ve.HeightRequest == 0 || ve.WidthRequest == 0))
                return;
            string line = Line(e, names);
            if (line != null)
                text.Append(new string(' ', depth * 2)).Append(line).Append('\n');
            int inner = line != null && (IsTappable(e) || e is ListView || e is ItemsView) ? depth + 1 : depth;
            if (e is ListView list)
            {
                foreach (var (cell, group, index) in ListCells(list))
                {
                    text.Append(new string(' ', inner * 2)).Append("[" + (list.IsGroupingEnabled ? group + "." : "") + index + "]")
                        .Append(cell.BindingContext == list.SelectedItem && cell.BindingContext != null ? " (selected)" : "").Append('\n');
                    Describe(cell, inner + 1, names, text);
                }
                return;
            }
            if (e is ItemsView items)
            {
                var structured = items as StructuredItemsView;
                foreach (var header in Header(structured?.Header))
                    Describe(header, inner, names, text);
                var all = ItemsOf(items);
                if (all.Count == 0 && items.EmptyView != null)
                    text.Append(new string(' ', inner * 2)).Append("(empty) ").Append(items.EmptyView is Element ev ? "" : items.EmptyView.ToString()).Append('\n');
                if (all.Count == 0 && items.EmptyView is Element emptyView)
                    Describe(emptyView, inner + 1, names, text);
                for (int i = 0; i < all.Count; i++)
                {
                    bool selected = items is SelectableItemsView s && (s.SelectedItem == all[i].Item || (s.SelectedItems?.Contains(all[i].Item) ?? false));
                    text.Append(new string(' ', inner * 2)).Append("[" + i + "]").Append(selected ? " (selected)" : "").Append('\n');
                    Describe(all[i].View, inner + 1, names, text);
                }
                foreach (var footer in Header(structured?.Footer))
                    Describe(footer, inner, names, text);
                return;
            }
            foreach (var child in Children(e))
                Describe(child, inner, names, text);
        }

        string Line(Element e, Dictionary<Element, string> names)
        {
            names.TryGetValue(e, out var name);
            string n = name != null ? " " + name : "";
            var other = Describer(e, name);
            if (other != null)
                return other;
            string tap = IsTappable(e) && !(e is Button) && !(e is ToolbarItem) ? " [tap]" : "";
            string off = e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            string q(string s) => "\"" + (s ?? "") + "\"";
            switch (e)
            {
                case Label label: return "Label" + n + ": " + q(TextOf(label)) + tap;
                case Entry entry:
                    return "Entry" + n + ": " + q(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text)
                        + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")") + off;
                case Editor editor: return "Editor" + n + ": " + q(editor.Text) + (string.IsNullOrEmpty(editor.Placeholder) ? "" : " (" + editor.Placeholder + ")") + off;
                case SearchBar bar: return "SearchBar" + n + ": " + q(bar.Text) + (string.IsNullOrEmpty(bar.Placeholder) ? "" : " (" + bar.Placeholder + ")");
                case Button button: return "Button" + n + ": " + q(button.Text) + off;
                case ImageButton image: return "ImageButton" + n + ": " + TextOf(image) + off;
                case Image image: return "Image" + n + ": " + TextOf(image) + tap;
                case Picker picker:
                    return "Picker" + n + ": " + q(picker.Title) + " [" + string.Join(", ", picker.Items.Select((item, i) => (i == picker.SelectedIndex ? "*" : "") + i + ":" + item)) + "]" + off;
                case DatePicker date: return "DatePicker" + n + ": " + date.Date.ToString("yyyy-MM-dd") + off;
                case TimePicker time: return "TimePicker" + n + ": " + time.Time + off;
                case CheckBox check: return "CheckBox" + n + ": " + (check.IsChecked ? "[x]" : "[ ]") + off;
                case Switch sw: return "Switch" + n + ": " + (sw.IsToggled ? "on" : "off") + off;
                case RadioButton radio: return "RadioButton" + n + ": " + (radio.IsChecked ? "(o) " : "( ) ") + TextOf(radio) + off;
                case Slider slider: return "Slider" + n + ": " + slider.Value;
                case Stepper stepper: return "Stepper" + n + ": " + stepper.Value;
                case ActivityIndicator busy: return busy.IsRunning ? "(busy)" + n : null;
                case ToolbarItem item: return "[toolbar]" + n + " " + item.Text;
                case TextCell cell: return "Text" + n + ": " + q(cell.Text) + (string.IsNullOrEmpty(cell.Detail) ? "" : " " + q(cell.Detail));
                case WebView web: return "WebView" + n + ": " + ((web.Source as UrlWebViewSource)?.Url ?? "html");
                case ListView _: return "List" + n + ":";
                case ItemsView _: return "Items" + n + ":";
                case View view when tap != "": return "Tappable" + n + ":" + off;
            }
            if (name != null && e is View && !(e is Layout) && !(e is ContentView) && !(e is Frame) && !(e is BoxView))
                return e.GetType().Name + n;
            return null;
        }
    }
}
