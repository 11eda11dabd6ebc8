// Stand-in for the phone's touch screen and keys: the commands of the screen host, acting on the controls
// numbered by the last rendering and answering the dialog on top.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Plugin.Connectivity;
using Syncfusion.ListView.XForms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ScreenHost
{
    public sealed partial class Screen
    {
        public const string Help = "commands: type N text, tap N, pick N choice, row N i, swipe N i, refresh N, date N yyyy-MM-dd, "
            + "time N HH:mm, draw N, menu, back, ok, cancel, choose text, network on|off, wait seconds, show, quit";

        static readonly string[] numbered = { "tap", "type", "pick", "row", "swipe", "refresh", "date", "time", "draw" };
        string promptText;

        /// <summary>Runs one command, lets the app finish what it does, and returns the message and the new screen; null at quit.</summary>
        public string Do(string line)
        {
            string message;
            try
            {
                message = Command(line.Trim());
            }
            catch (Exception e)
            {
                PhonePlatform.Report(e);
                message = "";
            }
            if (message == null)
            {
                return null;
            }
            PhonePlatform.Pump();
            return (message.Length > 0 ? message + "\n" : "") + Render();
        }

        string Command(string line)
        {
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length > 0 ? words[0].ToLowerInvariant() : "show";
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var dialog = PhonePlatform.Dialogs.FirstOrDefault();
            switch (verb)
            {
                case "show":
                    return "";
                case "quit":
                    return null;
                case "wait":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                    {
                        return "wait takes a number of seconds";
                    }
                    PhonePlatform.Pump(TimeSpan.FromSeconds(seconds));
                    return "";
                case "network":
                    if (rest != "on" && rest != "off")
                    {
                        return "network takes on or off";
                    }
                    CrossConnectivity.Current.IsConnected = rest == "on";
                    return "network " + rest;
                case "ok":
                case "cancel":
                case "choose":
                    return Answer(dialog, verb, rest);
                case "back" when dialog != null:
                    return Answer(dialog, "cancel", "");
                case "type" when dialog is PromptArguments:
                    promptText = rest;
                    return "";
            }
            if (verb != "back" && verb != "menu" && !numbered.Contains(verb))
            {
                return $"unknown command: {verb} ({Help})";
            }
            if (dialog != null)
            {
                return "a dialog is open: answer it first (ok, cancel" + (dialog is ActionSheetArguments ? ", choose text" : "") + (dialog is PromptArguments ? ", type text" : "") + ")";
            }
            if (verb == "back")
            {
                return Back();
            }
            if (verb == "menu")
            {
                var flyout = chain.OfType<FlyoutPage>().FirstOrDefault();
                if (flyout == null || chain[0] != Application.Current.MainPage)
                {
                    return "there is no menu here";
                }
                flyout.IsPresented = true;
                return "";
            }
            words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !int.TryParse(words[0], out int n) || n < 1 || n > controls.Count)
            {
                return words.Length == 0 ? $"{verb} takes a control's number" : $"no control {words[0]} on the screen";
            }
            var (target, kind) = controls[n - 1];
            var arg = words.Length > 1 ? words[1].Trim() : "";
            if (target is VisualElement visual && !visual.IsEnabled || target is MenuItem item && !item.IsEnabled)
            {
                return $"{n} is disabled";
            }
            var result = Act(verb, target, arg, n);
            return result ?? $"{n} ({kind}) does not take {verb}";
        }

        // Null when the control does not take the command.
        string Act(string verb, object target, string arg, int n)
        {
            switch (verb, target)
            {
                case ("tap", IButtonController button):
                    button.SendClicked();
                    return "";
                case ("tap", ToolbarItem item):
                    ((IMenuItemController)item).Activate();
                    return "";
                case ("tap", Switch toggle):
                    toggle.IsToggled = !toggle.IsToggled;
                    return "";
                case ("tap", CheckBox check):
                    check.IsChecked = !check.IsChecked;
                    return "";
                case ("tap", View view) when Tappable(view):
                    foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        gesture.SendTapped(view);
                    }
                    return "";
                case ("type", InputView input):
                    if (input.IsReadOnly)
                    {
                        return $"{n} is read-only";
                    }
                    // The whole text lands in one assignment, so TextChanged fires once per
                    // command, where typing on the phone changes the text one key at a time.
                    input.Text = input.MaxLength >= 0 && arg.Length > input.MaxLength ? arg.Substring(0, input.MaxLength) : arg;
                    return "";
                case ("type", SfAutoComplete auto):
                    auto.Text = arg;
                    if (arg.Length > 0)
                    {
                        dropDowns.Add(auto);
                    }
                    else
                    {
                        dropDowns.Remove(auto);
                    }
                    return "";
                case ("pick", Picker picker):
                    // Sets the index directly; no picker dialog opens as it would on the phone.
                    return Choose(picker.Items, arg, n, i => picker.SelectedIndex = i);
                case ("pick", SfAutoComplete auto):
                    var suggestions = auto.Suggestions.ToList();
                    return Choose(suggestions.Select(s => Display(auto, s)).ToList(), arg, n, i =>
                    {
                        dropDowns.Remove(auto);
                        auto.Select(suggestions[i]);
                    });
                case ("pick", SfTabView tabs):
                    var visible = tabs.Items.Where(t => t.IsVisible).ToList();
                    return Choose(visible.Select(TabName).ToList(), arg, n, i => tabs.SelectedIndex = tabs.Items.IndexOf(visible[i]));
                case ("pick", TabbedPage tabs):
                    return Choose(tabs.Children.Select(t => t.Title).ToList(), arg, n, i => tabs.CurrentPage = tabs.Children[i]);
                case (_, View list) when (verb == "row" || verb == "swipe") && IsList(list):
                    var rows = Rows(list);
                    if (!int.TryParse(arg, out int row) || row < 1 || row > rows.Count)
                    {
                        return $"list {n} has no row {arg} (it has {rows.Count})";
                    }
                    return verb == "row" ? TapRow(list, rows[row - 1], row - 1) : SwipeRow(list, rows[row - 1], n);
                case ("refresh", ListView list):
                    if (!list.IsPullToRefreshEnabled || !list.RefreshAllowed)
                    {
                        return $"list {n} does not refresh";
                    }
                    list.BeginRefresh();
                    return "";
                case ("refresh", View view) when Ancestor<SfPullToRefresh>(view) != null:
                    Ancestor<SfPullToRefresh>(view).StartRefreshing();
                    return "";
                case ("date", DatePicker date):
                    if (!DateTime.TryParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                    {
                        return "date takes yyyy-MM-dd";
                    }
                    date.Date = day;
                    return "";
                case ("time", TimePicker time):
                    if (!TimeSpan.TryParseExact(arg, @"h\:mm", CultureInfo.InvariantCulture, out var clock) || clock.TotalHours >= 24)
                    {
                        return "time takes HH:mm";
                    }
                    time.Time = clock;
                    return "";
                case ("draw", SfImageEditor editor):
                    // One stroke, a little lower each time.
                    drawn.TryGetValue(editor, out int lines);
                    drawn[editor] = ++lines;
                    // Each draw adds a fixed straight stroke, the third from y 65 to y 85, where a
                    // finger on the phone can draw any path.
                    editor.Draw(new Point(20, 20 + 15 * lines), new Point(180, 40 + 15 * lines));
                    return "";
            }
            return null;
        }

        static bool IsList(View view)
        {
            return view is ListView || view is SfListView || view is CollectionView;
        }

        static string TapRow(View list, object row, int index)
        {
            switch (list)
            {
                case ListView view:
                    view.NotifyRowTapped(index, (Cell)row);
                    break;
                case SfListView view:
                    view.TapItem(row);
                    break;
                case CollectionView view when view.SelectionMode != SelectionMode.None:
                    view.SelectedItem = row;
                    break;
                default:
                    return "the rows of this list cannot be tapped";
            }
            return "";
        }

        static string SwipeRow(View list, object row, int n)
        {
            if (!(list is SfListView view) || !view.AllowSwiping)
            {
                return $"list {n} does not swipe";
            }
            // Always swipes right, where a finger on the phone can swipe either way.
            view.SwipeItem(row, Syncfusion.ListView.XForms.SwipeDirection.Right);
            return "";
        }

        // Picks the choice named exactly (case ignored), else the only one starting with it, else the only one holding it.
        static string Choose(IList<string> choices, string wanted, int n, Action<int> pick)
        {
            var found = new[]
            {
                choices.Where(c => string.Equals(c, wanted, StringComparison.OrdinalIgnoreCase)),
                choices.Where(c => c != null && c.StartsWith(wanted, StringComparison.OrdinalIgnoreCase)),
                choices.Where(c => c != null && c.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0),
            }.Select(m => m.ToList()).FirstOrDefault(m => m.Count > 0);
            if (wanted.Length == 0 || found == null || found.Count > 1)
            {
                return $"{(found == null ? "no" : "more than one")} choice \"{wanted}\" in {n}: {string.Join(" | ", choices)}";
            }
            pick(choices.IndexOf(found[0]));
            return "";
        }

        string Back()
        {
            if (openPopup != null && openPopup.IsOpen)
            {
                openPopup.Dismiss();
                return "";
            }
            var top = PhonePlatform.TopPage();
            var flyout = chain.OfType<FlyoutPage>().FirstOrDefault();
            if (flyout != null && flyout.IsPresented && top == Application.Current.MainPage)
            {
                flyout.IsPresented = false;
                return "";
            }
            // Where the phone would leave the app when no page handles the back button, this only
            // reports it.
            return top == null || top.SendBackButtonPressed() ? "" : "nothing to go back to (the phone would leave the app)";
        }

        string Answer(object dialog, string verb, string choice)
        {
            switch (dialog)
            {
                case null:
                    return "no dialog is open";
                case AlertArguments alert when verb != "choose":
                    PhonePlatform.Dialogs.Remove(dialog);
                    alert.SetResult(verb == "ok" && alert.Accept != null);
                    return "";
                case ActionSheetArguments sheet when verb == "choose":
                    var buttons = sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null).ToList();
                    return Choose(buttons, choice, 0, i =>
                    {
                        PhonePlatform.Dialogs.Remove(dialog);
                        sheet.SetResult(buttons[i]);
                    }).Replace(" in 0:", ":");
                case ActionSheetArguments sheet when verb == "cancel":
                    PhonePlatform.Dialogs.Remove(dialog);
                    sheet.SetResult(sheet.Cancel);
                    return "";
                case PromptArguments prompt when verb != "choose":
                    PhonePlatform.Dialogs.Remove(dialog);
                    prompt.SetResult(verb == "ok" ? promptText ?? prompt.InitialValue ?? "" : null);
                    promptText = null;
                    return "";
            }
            return $"the dialog does not take {verb}";
        }
    }
}
