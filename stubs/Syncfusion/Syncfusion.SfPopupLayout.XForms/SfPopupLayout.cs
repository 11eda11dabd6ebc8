// Stand-in for the Syncfusion SfPopupLayout control: shows its content and opens a popup built from its PopupView's template.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AutoSizeMode
    {
        None,
        Height,
        Width
    }

    public class PopupView
    {
        public DataTemplate ContentTemplate { get; set; }

        public bool ShowHeader { get; set; } = true;

        public bool ShowFooter { get; set; } = true;

        public AutoSizeMode AutoSizeMode { get; set; }
    }

    public class SfPopupLayout : ContentView
    {
        bool isOpen;

        public PopupView PopupView { get; set; } = new PopupView();

        // The popup's content while it is open, null when closed.
        public View OpenContent { get; private set; }

        /// <summary>
        /// A plain property here, so a binding cannot open or close the popup; Syncfusion's IsOpen
        /// is a bindable property.
        /// </summary>
        public bool IsOpen
        {
            get => isOpen;
            set
            {
                if (value)
                {
                    Show();
                }
                else
                {
                    Dismiss();
                }
            }
        }

        public event EventHandler Closed;

        public void Show()
        {
            if (isOpen)
            {
                return;
            }

            isOpen = true;
            OpenContent = PopupView.ContentTemplate?.CreateContent() as View;
            if (OpenContent != null)
            {
                // Parented here, the popup's bindings read this layout's BindingContext.
                OpenContent.Parent = this;
            }
        }

        public void Show(bool isRelative)
        {
            Show();
        }

        public void Dismiss()
        {
            if (!isOpen)
            {
                return;
            }

            isOpen = false;
            if (OpenContent != null)
            {
                OpenContent.Parent = null;
                OpenContent = null;
            }

            Closed?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (OpenContent != null)
            {
                SetInheritedBindingContext(OpenContent, BindingContext);
            }
        }
    }
}
