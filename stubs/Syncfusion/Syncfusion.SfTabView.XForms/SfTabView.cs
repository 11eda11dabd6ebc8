// Stand-in for the Syncfusion SfTabView control: tab items kept as its children, one of them selected.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode
    {
        Text,
        Image,
        ImageWithText
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; internal set; }

        public string Name { get; internal set; }
    }

    public class SfTabItem : ContentView
    {
        public string Title { get; set; }

        public ImageSource ImageSource { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class SfTabView : Layout<SfTabItem>
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

        public SfTabView()
        {
            // The items are the layout's children, so they inherit its BindingContext.
            Items.CollectionChanged += (sender, e) =>
            {
                Children.Clear();
                foreach (var item in Items)
                {
                    Children.Add(item);
                }
            };
        }

        public TabItemCollection Items { get; } = new TabItemCollection();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public int VisibleHeaderCount { get; set; }

        public TabDisplayMode DisplayMode { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (SfTabView)bindable;
            var index = (int)newValue;
            var name = index >= 0 && index < tabView.Items.Count ? tabView.Items[index].Title : null;
            tabView.SelectionChanged?.Invoke(tabView, new SelectionChangedEventArgs { Index = index, Name = name });
        }

        /// <summary>
        /// Only the selected item's content is placed, filling the whole area with no header strip,
        /// while Syncfusion's tab view draws tab headers beside the content.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
            {
                LayoutChildIntoBoundingRegion(Items[SelectedIndex], new Rectangle(x, y, width, height));
            }
        }
    }
}
