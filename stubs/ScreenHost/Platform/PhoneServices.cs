// Stand-in for the phone's platform services (what Xamarin.Forms' Android platform registers): device
// info, named sizes, system styles, timers, the animation ticker, hashes and streams.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ScreenHost
{
    sealed class PhoneServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !PhonePlatform.OnMainThread;

        /// <summary>
        /// Always Light, whatever the phone is set to, where Android reports the system's dark or
        /// light mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            PhonePlatform.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption.
            return new double[] { 14, 10, 14, 17, 22, 16, 14, 24, 16, 12 }[(int)size];
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return http.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Only the platform's image loaders cache files here, and no renderer loads images on this phone.
            throw new NotSupportedException("the screen host loads no images");
        }

        /// <summary>
        /// Only logs the address, where Android hands it to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("[uri] open " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            PhonePlatform.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            PhonePlatform.QuitRequested = true;
        }

        /// <summary>
        /// Ignores the view and its height constraint: every view measures at most 200 wide and 40
        /// high, where Android measures the real native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // No native views: a line of text's size.
            return new SizeRequest(new Size(Math.Min(widthConstraint, 200), 40));
        }
    }

    sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes, where Android reads them from the display; 1080 by 2160 at a factor of
        /// 2.625 gives about 411 by 823 scaled.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2160);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2160 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    sealed class PhoneResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(16),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
            };
        }

        static Style LabelStyle(double size)
        {
            return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
        }
    }

    // Animation frames, about sixty a second, on the main thread.
    sealed class PhoneTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            PhonePlatform.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (enabled)
                {
                    SendSignals(-1);
                }
                return enabled;
            });
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }
    }
}
