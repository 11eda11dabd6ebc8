// Stand-in for the Syncfusion SfAutoComplete control: a text box suggesting the DataSource items that match its text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    /// <summary>
    /// Only these two modes exist in this stub, and both ignore case; Syncfusion's enum also has
    /// EndsWith, Equals and case-sensitive variants, among others.
    /// </summary>
    public enum SuggestionMode
    {
        StartsWith,
        Contains
    }

    /// <summary>
    /// Syncfusion also offers a Delimiter mode, which puts the picked items in the text box
    /// separated by a delimiter; this stub has only None and Token.
    /// </summary>
    public enum MultiSelectMode
    {
        None,
        Token
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object AddedItems { get; internal set; }

        public object RemovedItems { get; internal set; }
    }

    public class SfAutoComplete : View
    {
        public static readonly BindableProperty DataSourceProperty = Create(nameof(DataSource), typeof(IEnumerable), null);
        public static readonly BindableProperty DisplayMemberPathProperty = Create(nameof(DisplayMemberPath), typeof(string), null);
        public static readonly BindableProperty TextProperty = Create(nameof(Text), typeof(string), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemProperty = Create(nameof(SelectedItem), typeof(object), null, BindingMode.TwoWay);
        public static readonly BindableProperty SuggestionModeProperty = Create(nameof(SuggestionMode), typeof(SuggestionMode), SuggestionMode.StartsWith);
        public static readonly BindableProperty MultiSelectModeProperty = Create(nameof(MultiSelectMode), typeof(MultiSelectMode), MultiSelectMode.None);
        public static readonly BindableProperty WatermarkProperty = Create(nameof(Watermark), typeof(string), null);

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        // In multi-select mode this is the list of the selected items.
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public SuggestionMode SuggestionMode
        {
            get => (SuggestionMode)GetValue(SuggestionModeProperty);
            set => SetValue(SuggestionModeProperty, value);
        }

        public MultiSelectMode MultiSelectMode
        {
            get => (MultiSelectMode)GetValue(MultiSelectModeProperty);
            set => SetValue(MultiSelectModeProperty, value);
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        // The DataSource items whose display text matches Text (case ignored); all of them when Text is empty.
        public IEnumerable<object> Suggestions
        {
            get
            {
                var items = DataSource?.Cast<object>() ?? Enumerable.Empty<object>();
                var text = Text;
                if (string.IsNullOrEmpty(text))
                {
                    return items.ToList();
                }

                return items.Where(item =>
                {
                    var display = DisplayText(item) ?? string.Empty;
                    return SuggestionMode == SuggestionMode.Contains
                        ? display.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                        : display.StartsWith(text, StringComparison.OrdinalIgnoreCase);
                }).ToList();
            }
        }

        // Picks a suggestion; in multi-select mode picking a selected item again removes it.
        public void Select(object item)
        {
            if (MultiSelectMode == MultiSelectMode.None)
            {
                var previous = SelectedItem;
                SelectedItem = item;
                Text = DisplayText(item);
                var removed = previous != null && !previous.Equals(item) ? previous : null;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { AddedItems = item, RemovedItems = removed });
                return;
            }

            if (!(SelectedItem is IList selected))
            {
                SelectedItem = selected = new List<object>();
            }

            var wasSelected = selected.Contains(item);
            Text = string.Empty;
            SelectionChanged?.Invoke(this, wasSelected
                ? new SelectionChangedEventArgs { RemovedItems = item }
                : new SelectionChangedEventArgs { AddedItems = item });

            // A handler may already have updated a bound list; only what is still missing is changed.
            if (wasSelected && selected.Contains(item))
            {
                selected.Remove(item);
            }
            else if (!wasSelected && !selected.Contains(item))
            {
                selected.Add(item);
            }
        }

        string DisplayText(object item)
        {
            var property = string.IsNullOrEmpty(DisplayMemberPath) ? null : item?.GetType().GetProperty(DisplayMemberPath);
            return (property != null ? property.GetValue(item) : item)?.ToString();
        }

        static BindableProperty Create(string name, Type type, object defaultValue, BindingMode mode = BindingMode.OneWay)
        {
            return BindableProperty.Create(name, type, typeof(SfAutoComplete), defaultValue, mode);
        }
    }
}
