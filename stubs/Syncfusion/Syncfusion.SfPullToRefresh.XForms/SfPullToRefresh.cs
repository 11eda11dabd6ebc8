// Stand-in for the Syncfusion SfPullToRefresh control: shows its pullable content; a pull raises Refreshing.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType
    {
        Push,
        SlideOnTop
    }

    [ContentProperty(nameof(PullableContent))]
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);

        public View PullableContent
        {
            get => Content;
            set => Content = value;
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public TransitionType TransitionMode { get; set; }

        /// <summary>
        /// Never read, since no pull is tracked; Syncfusion uses it as the pull distance that
        /// starts a refresh.
        /// </summary>
        public double PullingThreshold { get; set; }

        public double RefreshContentHeight { get; set; }

        public double RefreshContentThreshold { get; set; }

        public double RefreshContentWidth { get; set; }

        public event EventHandler Refreshing;

        public void StartRefreshing()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }
}
