/*
 * Supplies the About page with its title and a command that asks the platform to open a fixed web
 * address.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "About";
            OpenWebCommand = new Command(() => Device.OpenUri(new Uri("https://xamarin.com/platform")));
        }

        public ICommand OpenWebCommand { get; }
    }
}
