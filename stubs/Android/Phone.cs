// Stand-in of an Android phone: it boots an app from its assembly and a data folder, runs one UI
// thread with its message queue, drives the activities' lifecycle, prints the foreground screen as
// text and takes a user's taps. The console in stubs/Device and the tests drive it the same way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using Google.Android.Material.BottomNavigation;

namespace StandIn
{
    public class Phone
    {
        static readonly Dictionary<string, Type> viewTypes = typeof(Phone).Assembly.GetTypes()
            .Where(t => t.GetCustomAttribute<RegisterAttribute>() != null)
            .ToDictionary(t => t.GetCustomAttribute<RegisterAttribute>().Name.Replace('/', '.'));

        static readonly HttpWatch http = new HttpWatch();

        readonly Looper looper = new Looper();
        readonly Type resource;
        readonly List<Activity> activities = new List<Activity>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<string> handedOver = new List<string>();
        string toast;

        public static Phone Current { get; private set; }

        public string AppFolder { get; }
        public string DataFolder { get; }
        public string PackageName { get; }
        /// <summary>
        /// What made the app stop, as Android would report it; null while it runs.
        /// </summary>
        public Exception Crash { get; private set; }

        internal LocalBroadcastManager Broadcasts { get; } = new LocalBroadcastManager();

        Phone(Assembly app, string dataFolder)
        {
            AppFolder = Path.GetDirectoryName(app.Location);
            DataFolder = Path.GetFullPath(dataFolder);
            resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            PackageName = XDocument.Load(Path.Combine(AppFolder, "AndroidManifest.xml")).Root.Attribute("package").Value;
            looper.Crashed += e => Crash ??= e;
        }

        /// <summary>
        /// Creates the app's [Application] class, runs its OnCreate and starts the activity marked
        /// MainLauncher. A phone launched before is switched off.
        /// </summary>
        public static Phone Launch(Assembly app, string dataFolder)
        {
            Current?.Quit();
            var phone = Current = new Phone(app, dataFolder);
            phone.Do(() =>
            {
                var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.Context = application;
                application.OnCreate();
                var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                application.StartActivity(new Intent(application, launcher));
            });
            return phone;
        }

        public void Quit() => looper.Quit();

        Activity Top => activities.LastOrDefault();

        internal Java.IO.File DataDir(string relative)
        {
            var path = Path.Combine(DataFolder, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal int IdOf(string kind, string name) =>
            (int)(resource.GetNestedType(kind).GetField(name)?.GetValue(null) ?? throw new ArgumentException($"no resource {kind}.{name}"));

        internal string NameOf(string kind, int id) =>
            resource.GetNestedType(kind).GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        /// <summary>
        /// Only the unqualified resource folder is read, as
        /// Resources/&lt;kind&gt;/&lt;name&gt;.xml. Android chooses among qualified folders such as
        /// layout-land by the device configuration.
        /// </summary>
        internal XElement ReadResource(string kind, int id) =>
            XDocument.Load(Path.Combine(AppFolder, "Resources", kind.ToLowerInvariant(), NameOf(kind, id) + ".xml")).Root;

        /// <summary>
        /// The view class of a layout tag: a full Java name, or a short one of android.widget,
        /// android.view or android.webkit.
        /// </summary>
        internal Type ViewType(string tag) =>
            new[] { tag, "android.widget." + tag, "android.view." + tag, "android.webkit." + tag }.Select(viewTypes.GetValueOrDefault).FirstOrDefault(t => t != null)
            ?? throw new InvalidOperationException("Error inflating class " + tag);

        internal void Post(Action action) => looper.Post(_ => action(), null);

        internal void RunOnUiThread(Action action)
        {
            if (looper.OnThread)
                action();
            else
                Post(action);
        }

        /// <summary>
        /// Runs on the UI thread and waits for it; an exception comes back to the caller.
        /// </summary>
        void Do(Action action) => looper.Send(_ => action(), null);

        /// <summary>
        /// A user's command: the toast and the intents handed over before it are gone.
        /// </summary>
        void Command(Action action) => Do(() =>
        {
            toast = null;
            lock (handedOver)
                handedOver.Clear();
            action();
        });

        /// <summary>
        /// A toast stays until the next user command clears it; Android hides it after a fixed
        /// short or long time.
        /// </summary>
        internal void ShowToast(string text) => toast = text;

        internal void ShowDialog(Dialog dialog) => dialogs.Add(dialog);

        internal void StartActivity(Intent intent)
        {
            // An intent with no component is only recorded as handed to another app and is never
            // resolved. Android resolves implicit intents against the filters of all installed
            // apps, this one included.
            if (intent.Component == null)
            {
                lock (handedOver)
                    handedOver.Add(intent.ToString());
                return;
            }
            Post(() =>
            {
                var below = activities.ToList();
                var previous = Top;
                if (previous != null)
                    Stop(previous, pauseOnly: true);
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activities.Add(activity);
                activity.OnCreate(null);
                Tell(c => c.OnActivityCreated(activity, null));
                Start(activity);
                if (previous != null)
                    Stop(previous, pauseOnly: false);
                if (intent.Flags.HasFlag(ActivityFlags.NewTask | ActivityFlags.ClearTask))
                    below.ForEach(Destroy);
            });
        }

        internal void Finish(Activity activity) => Post(() =>
        {
            if (!activities.Contains(activity))
                return;
            bool wasTop = activity == Top;
            // The finished activity is stopped and destroyed before the one below it starts again.
            // Android resumes the one below first and calls its OnRestart before OnStart, which
            // never happens here.
            Destroy(activity);
            if (wasTop && Top != null)
                Start(Top);
        });

        void Tell(Action<Application.IActivityLifecycleCallbacks> call) => ((Application)Application.Context).Callbacks.ToList().ForEach(call);

        void Start(Activity activity)
        {
            activity.Started = true;
            activity.OnStart();
            Tell(c => c.OnActivityStarted(activity));
            var fragments = (activity as FragmentActivity)?.SupportFragmentManager.Added.ToList() ?? new List<Fragment>();
            fragments.ForEach(f => f.OnStart());
            activity.OnResume();
            Tell(c => c.OnActivityResumed(activity));
            fragments.ForEach(f => f.OnResume());
        }

        void Stop(Activity activity, bool pauseOnly)
        {
            if (!activity.Started)
                return;
            if (pauseOnly)
            {
                activity.OnPause();
                Tell(c => c.OnActivityPaused(activity));
                return;
            }
            activity.Started = false;
            activity.OnStop();
            Tell(c => c.OnActivityStopped(activity));
        }

        void Destroy(Activity activity)
        {
            Stop(activity, pauseOnly: true);
            Stop(activity, pauseOnly: false);
            activities.Remove(activity);
            activity.OnDestroy();
            Tell(c => c.OnActivityDestroyed(activity));
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to run for a quarter of a second on end and no
        /// HTTP request has been in flight for a second (a response's body is read after its
        /// headers), or until maxSeconds have passed.
        /// </summary>
        public void WaitIdle(double maxSeconds = 10)
        {
            var clock = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            while (clock.Elapsed.TotalSeconds < maxSeconds)
            {
                if (!looper.Idle || http.InFlight > 0)
                    quietSince = clock.Elapsed;
                else if (clock.Elapsed - quietSince > TimeSpan.FromMilliseconds(250) && http.QuietFor > TimeSpan.FromSeconds(1))
                    return;
                Thread.Sleep(10);
            }
        }

        View Find(int id)
        {
            if (dialogs.Count > 0)
                throw new InvalidOperationException("a dialog is open");
            return Shown(Top?.Content).FirstOrDefault(v => v.Id == id) ?? throw new ArgumentException($"no view {NameOf("Id", id)} on the screen");
        }

        static IEnumerable<View> Shown(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            foreach (var child in (view as ViewGroup)?.Children.ToList() ?? new List<View>())
                foreach (var shown in Shown(child))
                    yield return shown;
        }

        public void Tap(string id) => Command(() => Find(IdOf("Id", id)).PerformClick());

        public void Item(string listId, int position) => Command(() =>
        {
            var list = (ListView)Find(IdOf("Id", listId));
            if (position < 0 || position >= list.ChildCount)
                throw new ArgumentException($"{listId} has no row {position}");
            list.PerformItemClick(position);
        });

        public void Type(string id, string text) => Command(() => ((SearchView)Find(IdOf("Id", id))).SetQuery(text, false));

        public void Nav(string id) => Command(() =>
        {
            var item = (BottomNavigationItemView)Find(IdOf("Id", id));
            var navigation = Shown(Top.Content).OfType<BottomNavigationView>().First(n => n.Items.Contains(item));
            navigation.Select(item);
        });

        public void Menu(string title) => Command(() =>
        {
            // Only the added fragments' OnOptionsItemSelected is asked. Android first offers the
            // item to the activity's own OnOptionsItemSelected.
            var item = OptionsMenu(Top).FirstOrDefault(i => i.Title == title) ?? throw new ArgumentException($"no menu item {title}");
            foreach (var fragment in ((FragmentActivity)Top).SupportFragmentManager.Added.Where(f => f.HasOptionsMenu).ToList())
                if (fragment.OnOptionsItemSelected(item))
                    break;
        });

        public void Choose(int position) => Command(() =>
        {
            var dialog = dialogs.LastOrDefault(d => d.Items != null) ?? throw new InvalidOperationException("no dialog with a list is open");
            dialog.CheckedItem = position;
            dialog.ItemHandler?.Invoke(dialog, new DialogClickEventArgs(position));
        });

        public void Button(string text) => Command(() =>
        {
            var dialog = dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
            var button = dialog.Buttons.FirstOrDefault(b => b.Text == text);
            if (button.Text == null)
                throw new ArgumentException($"the dialog has no button {text}");
            button.Handler?.Invoke(dialog, new DialogClickEventArgs(button.Which));
            dialogs.Remove(dialog);
        });

        /// <summary>
        /// Cancels a cancelable dialog, else pops the fragment back stack, else finishes the
        /// activity.
        /// </summary>
        public void Back() => Command(() =>
        {
            if (dialogs.Count > 0)
            {
                if (dialogs.Last().Cancelable)
                    dialogs.RemoveAt(dialogs.Count - 1);
                return;
            }
            // Back goes straight to the fragment back stack and Finish without calling the
            // activity's OnBackPressed. Android calls that method, and an app may override it.
            if (Top is FragmentActivity activity && activity.SupportFragmentManager.PopBackStackImmediate(null, 0))
                return;
            Top?.Finish();
        });

        List<IMenuItem> OptionsMenu(Activity activity)
        {
            if (activity.MenuDirty || activity.OptionsMenu == null)
            {
                activity.MenuDirty = false;
                var menu = new Android.Views.Menu();
                // The menu is built from fragments alone; Android also calls the activity's
                // OnCreateOptionsMenu and OnPrepareOptionsMenu.
                foreach (var fragment in (activity as FragmentActivity)?.SupportFragmentManager.Added.Where(f => f.HasOptionsMenu).ToList() ?? new List<Fragment>())
                    fragment.OnCreateOptionsMenu(menu, new MenuInflater(activity));
                activity.OptionsMenu = menu.Items.Cast<IMenuItem>().ToList();
            }
            return activity.OptionsMenu;
        }

        /// <summary>
        /// The foreground activity's visible views in order, then its options menu, an open dialog,
        /// the last toast, the intents handed to other apps and a crash.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            Do(() =>
            {
                if (Top == null)
                {
                    screen.AppendLine("(no activity: the app is closed)");
                    return;
                }
                screen.AppendLine($"== {Top.GetType().Name} ==");
                foreach (var line in Describe(Top.Content))
                    screen.AppendLine(line);
                var menu = OptionsMenu(Top);
                if (menu.Count > 0)
                    screen.AppendLine("menu: " + string.Join(" | ", menu.Select(i => i.Title)));
                foreach (var dialog in dialogs)
                {
                    screen.AppendLine($"dialog: {dialog.Title} {dialog.Message}".TrimEnd());
                    for (int i = 0; dialog.Items != null && i < dialog.Items.Length; i++)
                        screen.AppendLine($"  ({(i == dialog.CheckedItem ? "x" : " ")}) {dialog.Items[i]}");
                    screen.AppendLine("  " + string.Join(" ", dialog.Buttons.Select(b => $"[{b.Text}]")));
                }
                if (toast != null)
                    screen.AppendLine("toast: " + toast);
            });
            lock (handedOver)
                handedOver.ForEach(intent => screen.AppendLine("handed to another app: " + intent));
            if (Crash != null)
                screen.AppendLine("CRASH: " + Crash);
            return screen.ToString();
        }

        IEnumerable<string> Describe(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            var name = NameOf("Id", view.Id) ?? view.GetType().Name;
            switch (view)
            {
                case BottomNavigationView navigation:
                    yield return $"{name}: " + string.Join(" | ", navigation.Items.Select(i => i.ItemData.Title + (i.ItemData.IsChecked ? "*" : "")));
                    yield break;
                case ListView list:
                    yield return $"{name}:";
                    for (int i = 0; i < list.ChildCount; i++)
                        yield return $"  [{i}] " + string.Join(" | ", Describe(list.GetChildAt(i)).Select(line => line.Replace("\n", " / ")));
                    yield break;
                case SearchView search:
                    yield return $"{name}: {search.Query} ({search.QueryHint})";
                    yield break;
                case WebView web:
                    yield return $"{name}: {web.Text}";
                    yield break;
                case Android.Widget.Button button:
                    yield return $"{name}: [{button.Text}]";
                    yield break;
                case TextView text:
                    if (!string.IsNullOrEmpty(text.Text))
                        yield return $"{name}: {Escape(text.Text)}";
                    yield break;
                case ImageView image:
                    yield return $"{name}: " + (image.Bitmap == null ? "no image" : $"image {image.Bitmap.Width}x{image.Bitmap.Height}");
                    yield break;
                case ViewGroup group:
                    foreach (var child in group.Children.ToList())
                        foreach (var line in Describe(child))
                            yield return line;
                    yield break;
            }
        }

        /// <summary>
        /// Icon font glyphs (private use characters) are printed as their code.
        /// </summary>
        static string Escape(string text) => string.Concat(text.Select(c => c >= '\uE000' && c <= '\uF8FF' ? $"\\u{(int)c:X4}" : c.ToString()));

        /// <summary>
        /// The UI thread: one queue of messages, run in order, with a SynchronizationContext so that
        /// awaits in UI code come back to it.
        /// </summary>
        sealed class Looper : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            readonly Thread thread;
            volatile bool running;

            public event Action<Exception> Crashed;

            public Looper()
            {
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }

            public bool OnThread => Thread.CurrentThread == thread;

            public bool Idle => queue.Count == 0 && !running;

            void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    running = true;
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // The loop keeps running later messages after an uncaught exception; on
                        // Android such an exception ends the app's process.
                        Crashed?.Invoke(e);
                    }
                    running = false;
                }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    queue.Add(() => d(state));
                }
                catch (InvalidOperationException)
                {
                    // The phone is off: the message is dropped.
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (OnThread)
                {
                    d(state);
                    return;
                }
                ExceptionDispatchInfo error = null;
                using var done = new ManualResetEventSlim();
                queue.Add(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                error?.Throw();
            }

            public override SynchronizationContext CreateCopy() => this;

            public void Quit() => queue.CompleteAdding();
        }

        /// <summary>
        /// Counts the HTTP requests in flight in this process, from the HTTP handler's diagnostic
        /// events.
        /// </summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly Stopwatch clock = Stopwatch.StartNew();
            int inFlight;
            long lastEvent = long.MinValue / 2;

            public HttpWatch()
            {
                DiagnosticListener.AllListeners.Subscribe(this);
            }

            public int InFlight => Volatile.Read(ref inFlight);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }

            /// <summary>
            /// The time since a request last started or stopped.
            /// </summary>
            public TimeSpan QuietFor => clock.Elapsed - TimeSpan.FromTicks(Volatile.Read(ref lastEvent));

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key.EndsWith(".Start"))
                    Interlocked.Increment(ref inFlight);
                else if (value.Key.EndsWith(".Stop"))
                    Interlocked.Decrement(ref inFlight);
                Volatile.Write(ref lastEvent, clock.Elapsed.Ticks);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
