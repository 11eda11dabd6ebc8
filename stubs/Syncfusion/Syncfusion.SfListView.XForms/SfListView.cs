// Stand-in for the Syncfusion SfListView control: rows drawn from ItemsSource through ItemTemplate, tapped and swiped by item.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SwipeDirection
    {
        Left,
        Right
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }

        public SwipeDirection SwipeDirection { get; internal set; }

        public double SwipeOffset { get; internal set; }
    }

    public class SfListView : View
    {
        // How far a swipe that is carried through moves the row.
        const double FullSwipeOffset = 100.0;

        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null);
        public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty RightSwipeTemplateProperty = Create(nameof(RightSwipeTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty AllowSwipingProperty = Create(nameof(AllowSwiping), typeof(bool), false);
        public static readonly BindableProperty ItemSizeProperty = Create(nameof(ItemSize), typeof(double), 48.0);
        public static readonly BindableProperty SelectedItemProperty = Create(nameof(SelectedItem), typeof(object), null, BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Never used, since no row is drawn or dragged open; Syncfusion's list shows this template
        /// under a row swiped to the right.
        /// </summary>
        public DataTemplate RightSwipeTemplate
        {
            get => (DataTemplate)GetValue(RightSwipeTemplateProperty);
            set => SetValue(RightSwipeTemplateProperty, value);
        }

        public bool AllowSwiping
        {
            get => (bool)GetValue(AllowSwipingProperty);
            set => SetValue(AllowSwipingProperty, value);
        }

        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public void TapItem(object item)
        {
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
        }

        public void SwipeItem(object item, SwipeDirection direction)
        {
            if (AllowSwiping)
            {
                // SwipeOffset is always FullSwipeOffset; Syncfusion's list reports how far the row
                // was actually dragged.
                SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemData = item, SwipeDirection = direction, SwipeOffset = FullSwipeOffset });
            }
        }

        public void ResetSwipe(bool animate)
        {
            // A swipe here ends as it is raised, so no row is left swiped open to put back.
        }

        static BindableProperty Create(string name, Type type, object defaultValue, BindingMode mode = BindingMode.OneWay)
        {
            return BindableProperty.Create(name, type, typeof(SfListView), defaultValue, mode);
        }
    }
}
