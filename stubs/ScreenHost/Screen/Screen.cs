// Stand-in for the phone's screen: shows the page on top as text, each visible control numbered with its
// kind, label and value, and the dialog waiting for an answer. Commands.cs acts on the numbers.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Syncfusion.ListView.XForms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ScreenHost
{
    /// <summary>The screen as text; the numbers of the last rendering are the ones commands take.</summary>
    public sealed partial class Screen
    {
        readonly List<(object Target, string Kind)> controls = new List<(object, string)>();
        readonly StringBuilder text = new StringBuilder();
        List<Page> chain = new List<Page>();
        readonly HashSet<SfAutoComplete> dropDowns = new HashSet<SfAutoComplete>();
        readonly Dictionary<SfImageEditor, int> drawn = new Dictionary<SfImageEditor, int>();
        SfPopupLayout openPopup;

        public string Render()
        {
            controls.Clear();
            text.Clear();
            openPopup = null;
            chain = Chain(out string where);
            if (chain.Count == 0)
            {
                return "(no page)\n";
            }
            var leaf = chain[chain.Count - 1];
            var title = Enumerable.Reverse(chain).Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? leaf.GetType().Name;
            text.AppendLine($"==== {title}{(where == null ? "" : $" ({where})")}{(leaf.IsBusy ? " (busy)" : "")} ====");
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
            {
                Add(item, "toolbar", null, item.Text, item.IsEnabled);
            }
            foreach (var tabs in chain.OfType<TabbedPage>())
            {
                Add(tabs, "tabs", null, string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? c.Title + "*" : c.Title)));
            }
            // Only a ContentPage's content is walked; any other leaf page shows just its title,
            // toolbar items and tabs.
            if (leaf is ContentPage content)
            {
                Walk(content.Content, null);
            }
            ShowDialog();
            return text.ToString();
        }

        // The pages shown, outermost first: a modal page or the main page, then through menus, navigation and tabs.
        static List<Page> Chain(out string where)
        {
            var pages = new List<Page>();
            var page = PhonePlatform.TopPage();
            where = page != null && page != Application.Current.MainPage ? "modal" : null;
            while (page != null)
            {
                pages.Add(page);
                if (page is FlyoutPage flyout)
                {
                    where = where == "modal" ? where : flyout.IsPresented ? "menu" : "detail";
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else
                {
                    page = (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
            return pages;
        }

        void Add(object target, string kind, string label, string value, bool enabled = true)
        {
            controls.Add((target, kind));
            text.Append($"{controls.Count,3} {kind,-8}");
            text.Append(string.IsNullOrEmpty(label) ? "" : $" [{label}]");
            text.Append(value == null ? "" : " " + value);
            text.AppendLine(enabled ? "" : " (disabled)");
        }

        static string Quote(string value)
        {
            return "\"" + value + "\"";
        }

        // A tab shown by its image alone is named by the image's file.
        static string TabName(SfTabItem item)
        {
            return string.IsNullOrEmpty(item.Title) ? $"(image {(item.ImageSource as FileImageSource)?.File})" : item.Title;
        }

        static bool Tappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        void Walk(Element element, string label)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is View area && (area is Layout || area is ContentView) && Tappable(area))
            {
                Add(area, "area", label, "(tap)", area.IsEnabled);
            }
            switch (element)
            {
                case SfTextInputLayout layout:
                    Walk(layout.InputView, layout.Hint);
                    break;
                case SfPopupLayout popup when popup.OpenContent != null:
                    openPopup = popup;
                    text.AppendLine("    ---- popup (back closes it) ----");
                    Walk(popup.OpenContent, null);
                    break;
                case SfTabView tabs:
                    Add(tabs, "tabs", label, string.Join(" | ", tabs.Items.Where(i => i.IsVisible)
                        .Select(i => tabs.Items.IndexOf(i) == tabs.SelectedIndex ? TabName(i) + "*" : TabName(i))));
                    if (tabs.SelectedIndex >= 0 && tabs.SelectedIndex < tabs.Items.Count)
                    {
                        Walk(tabs.Items[tabs.SelectedIndex], null);
                    }
                    break;
                case SfAutoComplete auto:
                    // The suggestions drop down while the user types, until one is picked.
                    var suggestions = dropDowns.Contains(auto) ? auto.Suggestions.Select(i => Display(auto, i)).ToList() : new List<string>();
                    // In token mode the picked items stand in the box as tokens.
                    var tokens = auto.MultiSelectMode == MultiSelectMode.Token && auto.SelectedItem is System.Collections.IList picked && picked.Count > 0
                        ? " tokens " + string.Join(" | ", picked.Cast<object>().Select(i => Display(auto, i))) : "";
                    // At most ten suggestions are listed, followed by a count of the rest, where
                    // the phone's drop-down scrolls through all of them.
                    Add(auto, "autocomplete", label ?? auto.Watermark, Quote(auto.Text) + tokens + (suggestions.Count == 0
                        ? "" : " suggests " + string.Join(" | ", suggestions.Take(10)) + (suggestions.Count > 10 ? $" (+{suggestions.Count - 10})" : "")), auto.IsEnabled);
                    break;
                case SfImageEditor editor:
                    drawn.TryGetValue(editor, out int lines);
                    Add(editor, "drawing", label, $"{(editor.Source == null ? "blank" : "on an image")}, {lines} strokes drawn", editor.IsEnabled);
                    break;
                case SfListView list:
                    AddList(list, label, list.ItemTemplate, list.AllowSwiping ? "swipe" : null);
                    break;
                case ListView list:
                    AddList(list, label, list.ItemTemplate, null);
                    break;
                case CollectionView list:
                    AddList(list, label, list.ItemTemplate, null);
                    break;
                case Button button:
                    Add(button, "button", label, button.Text, button.IsEnabled);
                    break;
                case ImageButton button:
                    Add(button, "button", label, $"(image {(button.Source as FileImageSource)?.File})", button.IsEnabled);
                    break;
                case Label caption:
                    var value = caption.FormattedText?.ToString() ?? caption.Text;
                    if (!string.IsNullOrEmpty(value))
                    {
                        Add(caption, Tappable(caption) ? "link" : "label", label, Quote(value), caption.IsEnabled);
                    }
                    break;
                case Entry entry:
                    Add(entry, "entry", label ?? entry.Placeholder, Quote(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text),
                        entry.IsEnabled && !entry.IsReadOnly);
                    break;
                case Editor editor:
                    Add(editor, "editor", label ?? editor.Placeholder, Quote(editor.Text), editor.IsEnabled && !editor.IsReadOnly);
                    break;
                case SearchBar search:
                    Add(search, "search", label ?? search.Placeholder, Quote(search.Text), search.IsEnabled);
                    break;
                case Picker picker:
                    Add(picker, "picker", label ?? picker.Title, Quote(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count
                        ? picker.Items[picker.SelectedIndex] : "") + " of " + string.Join(" | ", picker.Items), picker.IsEnabled);
                    break;
                case DatePicker date:
                    // Always yyyy-MM-dd, whatever the picker's Format, which the phone would use
                    // to show the date.
                    Add(date, "date", label, date.Date.ToString("yyyy-MM-dd"), date.IsEnabled);
                    break;
                case TimePicker time:
                    // Always 24-hour hh:mm, whatever the picker's Format, so 2:05 in the afternoon
                    // shows as 14:05.
                    Add(time, "time", label, time.Time.ToString(@"hh\:mm"), time.IsEnabled);
                    break;
                case Switch toggle:
                    Add(toggle, "switch", label, toggle.IsToggled ? "on" : "off", toggle.IsEnabled);
                    break;
                case CheckBox check:
                    Add(check, "check", label, check.IsChecked ? "on" : "off", check.IsEnabled);
                    break;
                case Image image:
                    Add(image, "image", label, image.Source == null || image.Source.IsEmpty ? "empty" : "present");
                    break;
                case ActivityIndicator busy when busy.IsRunning:
                    text.AppendLine("    (busy)");
                    break;
                case Grid grid:
                    foreach (var child in grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn))
                    {
                        Walk(child, null);
                    }
                    break;
                default:
                    // A ScrollView's content is listed in full, whether or not it is scrolled into
                    // view.
                    foreach (var child in ((IElementController)element).LogicalChildren)
                    {
                        Walk(child, null);
                    }
                    break;
            }
        }

        void AddList(View list, string label, DataTemplate template, string note)
        {
            // Builds a row for every item on each rendering, where the phone's lists create rows
            // only for the items in view.
            var rows = Rows(list).Select(row => RowText(Content(list, template, row))).ToList();
            var refresh = Ancestor<SfPullToRefresh>(list);
            var refreshing = (list as ListView)?.IsRefreshing == true || refresh?.IsRefreshing == true;
            Add(list, "list", label, $"{rows.Count} rows{(note == null ? "" : ", " + note)}{(refreshing ? " (refreshing)" : "")}", list.IsEnabled);
            for (int i = 0; i < rows.Count; i++)
            {
                text.AppendLine($"      {i + 1}. {rows[i]}");
            }
        }

        // A list's rows: a Xamarin.Forms ListView's cells, else the items of its ItemsSource.
        static IList<object> Rows(View list)
        {
            if (list is ListView view)
            {
                IReadOnlyList<Cell> cells = ((ITemplatedItemsView<Cell>)view).TemplatedItems;
                return cells.Cast<object>().ToList();
            }
            var source = (list as SfListView)?.ItemsSource ?? (list as ItemsView)?.ItemsSource;
            return source?.Cast<object>().ToList() ?? new List<object>();
        }

        // A row's content: the ListView's cell, or the item template's content bound to the item.
        static object Content(View list, DataTemplate template, object row)
        {
            if (row is Cell || template == null)
            {
                return row;
            }
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(row, list);
            }
            var content = template.CreateContent();
            if (content is BindableObject bindable)
            {
                bindable.BindingContext = row;
            }
            return content;
        }

        static string RowText(object content)
        {
            switch (content)
            {
                case TextCell cell:
                    return string.Join(" | ", new[] { cell.Text, cell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                case ViewCell cell:
                    return RowText(cell.View);
                case Element element:
                    return string.Join(" | ", Texts(element));
                default:
                    return content?.ToString();
            }
        }

        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            var value = element is Label label ? label.FormattedText?.ToString() ?? label.Text
                : element is Image image ? (image.Source == null || image.Source.IsEmpty ? "(no image)" : "(image)") : null;
            if (!string.IsNullOrEmpty(value))
            {
                yield return value;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var text in Texts(child))
                {
                    yield return text;
                }
            }
        }

        static T Ancestor<T>(Element element) where T : Element
        {
            while (element != null && !(element is T))
            {
                element = element.Parent;
            }
            return element as T;
        }

        static string Display(SfAutoComplete auto, object item)
        {
            var property = string.IsNullOrEmpty(auto.DisplayMemberPath) ? null : item?.GetType().GetProperty(auto.DisplayMemberPath);
            return (property != null ? property.GetValue(item) : item)?.ToString();
        }

        void ShowDialog()
        {
            switch (PhonePlatform.Dialogs.FirstOrDefault())
            {
                case AlertArguments alert:
                    text.AppendLine($"---- alert: {alert.Title} ----");
                    text.AppendLine("    " + alert.Message);
                    text.AppendLine(alert.Accept == null ? $"    [ok] {alert.Cancel}" : $"    [ok] {alert.Accept}  [cancel] {alert.Cancel}");
                    break;
                case ActionSheetArguments sheet:
                    text.AppendLine($"---- choose: {sheet.Title} ----");
                    foreach (var button in sheet.Buttons.Append(sheet.Destruction).Where(b => b != null))
                    {
                        text.AppendLine("    [choose] " + button);
                    }
                    text.AppendLine(sheet.Cancel == null ? "" : $"    [cancel] {sheet.Cancel}");
                    break;
                case PromptArguments prompt:
                    text.AppendLine($"---- prompt: {prompt.Title} ----");
                    text.AppendLine("    " + prompt.Message);
                    text.AppendLine($"    [type] {Quote(promptText ?? prompt.InitialValue)}{(string.IsNullOrEmpty(prompt.Placeholder) ? "" : $" ({prompt.Placeholder})")}");
                    text.AppendLine($"    [ok] {prompt.Accept}  [cancel] {prompt.Cancel}");
                    break;
            }
        }
    }
}
