/*
 * Setters store the new value and always raise PropertyChanged, even when it is unchanged. Derived
 * view models can override OnPropertyChanged to react before the event is raised.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using TorsaTo.Services;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, the page title and busy flag, and the
    /// data store registered by App.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        private string title = string.Empty;

        /// <summary>
        /// JsonIgnore keeps Newtonsoft.Json from serializing the store along with a view model. The
        /// store is looked up again on every read.
        /// </summary>
        [JsonIgnore]
        public IZendeRexDataStore ZendeRexDataStore => DependencyService.Get<IZendeRexDataStore>();

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
