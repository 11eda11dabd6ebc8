// Stand-in for the phone's platform (Xamarin.Forms' Android platform): the main-thread loop, the modal
// stack, Appearing/Disappearing and the dialogs. The screen host and the tests run the app on it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ScreenHost
{
    /// <summary>
    /// The phone's main thread: Device.BeginInvokeOnMainThread, timers and await continuations queue here
    /// and run while a thread pumps (that thread is then the main thread).
    /// </summary>
    public static class PhonePlatform
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<(DateTime Due, Action Run)> timers = new List<(DateTime, Action)>();
        static readonly AutoResetEvent wake = new AutoResetEvent(false);
        static readonly ModalPages modals = new ModalPages();
        static LoopContext context;
        static int mainThread, operations, requests;
        static List<Page> appeared = new List<Page>();

        /// <summary>Alerts, action sheets and prompts (AlertArguments, ActionSheetArguments, PromptArguments) waiting for an answer, oldest first.</summary>
        public static List<object> Dialogs { get; } = new List<object>();

        /// <summary>Exceptions that escaped the app's code on the main thread (on a phone, a crash).</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static bool QuitRequested { get; internal set; }

        internal static bool OnMainThread => context != null && Environment.CurrentManagedThreadId == mainThread;

        /// <summary>Fills Xamarin.Forms' platform services and makes the calling thread the main thread.</summary>
        public static void Init()
        {
            if (context == null)
            {
                context = new LoopContext();
                Device.PlatformServices = new PhoneServices();
                Device.Info = new PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
                // The XAML loader registers its resource loader with DependencyService, so it is loaded before the scan.
                Registrar.ExtraAssemblies = new[] { typeof(Xamarin.Forms.Xaml.Extensions).Assembly };
                Registrar.RegisterAll(new Type[0]);
                MessagingCenter.Subscribe<Page, AlertArguments>(context, Page.AlertSignalName, (p, a) => Dialogs.Add(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(context, Page.ActionSheetSignalName, (p, a) => Dialogs.Add(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(context, Page.PromptSignalName, (p, a) => Dialogs.Add(a));
                // Web calls in flight, so that the loop is not taken for idle while one is pending.
                ActivitySource.AddActivityListener(new ActivityListener
                {
                    ShouldListenTo = s => s.Name == "System.Net.Http",
                    Sample = (ref ActivityCreationOptions<ActivityContext> o) => ActivitySamplingResult.PropagationData,
                    ActivityStarted = a => Interlocked.Increment(ref requests),
                    ActivityStopped = a => Interlocked.Decrement(ref requests),
                });
            }
            mainThread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Creates the application on the main thread, starts it and runs until it is idle; what an earlier app left queued is dropped.</summary>
        public static T StartApp<T>(Func<T> create) where T : Application
        {
            Init();
            lock (gate)
            {
                queue.Clear();
                timers.Clear();
            }
            Dialogs.Clear();
            operations = 0;
            modals.Clear();
            T app = create();
            app.NavigationProxy.Inner = modals;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    modals.Clear();
                }
            };
            app.SendStart();
            Pump();
            return app;
        }

        public static void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
            }
            wake.Set();
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add((DateTime.UtcNow + interval, () =>
                {
                    if (callback())
                    {
                        StartTimer(interval, callback);
                    }
                }));
            }
            wake.Set();
        }

        /// <summary>Runs until the app is idle: nothing queued, no web call pending and no async handler running (at most a minute).</summary>
        public static void Pump()
        {
            PumpUntil(null, TimeSpan.FromMinutes(1));
        }

        /// <summary>Runs the loop for the given time.</summary>
        public static void Pump(TimeSpan duration)
        {
            var end = DateTime.UtcNow + duration;
            PumpUntil(() => DateTime.UtcNow >= end, duration);
        }

        /// <summary>Runs until done() holds (or, with no done, until idle); false when max passed first.</summary>
        public static bool PumpUntil(Func<bool> done, TimeSpan max)
        {
            Init();
            var end = DateTime.UtcNow + max;
            var last = DateTime.UtcNow;
            while (true)
            {
                ShowPages();
                if (done != null && done())
                {
                    return true;
                }
                if (RunOne(out bool posted))
                {
                    last = posted ? DateTime.UtcNow : last;
                    continue;
                }
                var now = DateTime.UtcNow;
                // An async handler still running (not waiting on a dialog) gets longer to post its next step.
                int quiet = operations > 0 && Dialogs.Count == 0 ? 2000 : 150;
                if (done == null && requests == 0 && (now - last).TotalMilliseconds >= quiet)
                {
                    return true;
                }
                if (now >= end)
                {
                    return false;
                }
                int wait = 20;
                lock (gate)
                {
                    if (timers.Count > 0)
                    {
                        wait = (int)Math.Clamp((timers.Min(t => t.Due) - now).TotalMilliseconds + 1, 0, wait);
                    }
                }
                wake.WaitOne(wait);
            }
        }

        /// <summary>Runs work on the main thread, pumps until it has finished and the app is idle, and rethrows its exception.</summary>
        public static T Run<T>(Func<Task<T>> work)
        {
            var task = Start(work);
            if (!task.IsCompleted)
            {
                throw new InvalidOperationException("the work waits for an answer to a dialog (PhonePlatform.Dialogs)");
            }
            return task.GetAwaiter().GetResult();
        }

        /// <summary>As Run&lt;T&gt;, but returns while the work waits for an answer to a dialog; answer it, then Pump.</summary>
        public static void Run(Func<Task> work)
        {
            var task = Start(async () =>
            {
                await work();
                return true;
            });
            if (task.IsCompleted)
            {
                task.GetAwaiter().GetResult();
            }
        }

        static Task<T> Start<T>(Func<Task<T>> work)
        {
            Task<T> task = null;
            Post(() =>
            {
                try
                {
                    task = work();
                }
                catch (Exception e)
                {
                    task = Task.FromException<T>(e);
                }
            });
            if (!PumpUntil(() => task != null && (task.IsCompleted || Dialogs.Count > 0), TimeSpan.FromMinutes(1)))
            {
                throw new TimeoutException("the work did not finish on the main thread within a minute");
            }
            Pump();
            return task;
        }

        /// <summary>The page on top: the last modal page, else the application's main page.</summary>
        public static Page TopPage()
        {
            var main = Application.Current?.MainPage;
            return modals.ModalStack.Count > 0 ? modals.ModalStack[modals.ModalStack.Count - 1] : main;
        }

        static bool RunOne(out bool posted)
        {
            Action next = null;
            posted = false;
            lock (gate)
            {
                if (queue.Count > 0)
                {
                    next = queue.Dequeue();
                    posted = true;
                }
                else
                {
                    int i = timers.FindIndex(t => t.Due <= DateTime.UtcNow);
                    if (i >= 0)
                    {
                        next = timers[i].Run;
                        timers.RemoveAt(i);
                    }
                }
            }
            if (next == null)
            {
                return false;
            }
            try
            {
                next();
            }
            catch (Exception e)
            {
                Report(e);
            }
            return true;
        }

        // An exception that escaped the app on the main thread: a crash on a phone; written to standard error here.
        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine("[crash] " + e);
        }

        // The renderers' part: pages that come on screen appear, pages that leave it disappear.
        static void ShowPages()
        {
            var now = new List<Page>();
            Collect(Application.Current == null ? null : TopPage(), now);
            var before = appeared;
            appeared = now;
            foreach (var page in Enumerable.Reverse(before).Where(p => !now.Contains(p)))
            {
                page.SendDisappearing();
            }
            foreach (var page in now.Where(p => !before.Contains(p)))
            {
                page.SendAppearing();
            }
        }

        static void Collect(Page page, List<Page> into)
        {
            if (page == null)
            {
                return;
            }
            into.Add(page);
            page.IsPlatformEnabled = true;
            if (page is FlyoutPage flyout)
            {
                Collect(flyout.Flyout, into);
                Collect(flyout.Detail, into);
            }
            else if (page is IPageContainer<Page> container)
            {
                Collect(container.CurrentPage, into);
            }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                PhonePlatform.Post(() => d(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref operations);
            }

            public override void OperationCompleted()
            {
                // An earlier app's handler may end after StartApp reset the count.
                if (Interlocked.Decrement(ref operations) < 0)
                {
                    Interlocked.Increment(ref operations);
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        // The platform's modal stack (Application's navigation hands modal pages to it).
        sealed class ModalPages : INavigation
        {
            readonly List<Page> pages = new List<Page>();

            public IReadOnlyList<Page> ModalStack => pages.ToList();

            public IReadOnlyList<Page> NavigationStack => new Page[0];

            public void Clear()
            {
                pages.Clear();
            }

            public Task PushModalAsync(Page page)
            {
                return PushModalAsync(page, true);
            }

            public Task PushModalAsync(Page page, bool animated)
            {
                pages.Add(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync()
            {
                return PopModalAsync(true);
            }

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = pages.LastOrDefault();
                if (page != null)
                {
                    pages.RemoveAt(pages.Count - 1);
                }
                return Task.FromResult(page);
            }

            public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();

            public void RemovePage(Page page) => throw NoNavigationPage();

            public Task PushAsync(Page page) => throw NoNavigationPage();

            public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();

            public Task<Page> PopAsync() => throw NoNavigationPage();

            public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();

            public Task PopToRootAsync() => throw NoNavigationPage();

            public Task PopToRootAsync(bool animated) => throw NoNavigationPage();

            static Exception NoNavigationPage()
            {
                return new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
        }
    }
}
