// Stand-in of Android.App, AndroidX.Fragment.App and AndroidX.AppCompat.App: the application,
// activities, fragments with their transactions and back stack, and alert dialogs. The phone
// (Phone.cs) drives their lifecycle on its UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [Flags]
    public enum PopBackStackFlags
    {
        None = 0,
        Inclusive = 1,
    }

    [Register("android/app/Application")]
    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }

        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    [Register("android/app/Activity")]
    public class Activity : ContextThemeWrapper
    {
        internal View Content;
        internal bool Started;
        internal bool MenuDirty = true;
        internal List<IMenuItem> OptionsMenu;

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public IWindowManager WindowManager { get; } = new WindowManager();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.Inflate(layoutResID, null);
        }

        public View FindViewById(int id) => Content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void RunOnUiThread(Action action) => Phone.Current.RunOnUiThread(action);

        public void InvalidateOptionsMenu() => MenuDirty = true;

        public void Finish() => Phone.Current.Finish(this);
    }

    public class Dialog : Java.Lang.Object
    {
        internal string Title;
        internal string Message;
        internal string[] Items;
        internal int CheckedItem = -1;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        internal bool Cancelable = true;

        public void Show() => Phone.Current.ShowDialog(this);
    }

    public class AlertDialog : Dialog
    {
        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            /// <summary>
            /// This stub ignores the context, while Android's builder takes its theme and resources
            /// from it.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, -1, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, -2, handler));
                return this;
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Items = items;
                dialog.CheckedItem = checkedItem;
                dialog.ItemHandler = handler;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.Cancelable = cancelable;
                return this;
            }

            /// <summary>
            /// This stub returns the one dialog the builder holds, so two calls give the same
            /// object; Android makes a new dialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.Fragment.App
{
    [Register("androidx/fragment/app/Fragment")]
    public class Fragment : Java.Lang.Object
    {
        internal int ContainerId;
        internal bool Created;
        bool hasOptionsMenu;

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        public string Tag { get; internal set; }

        public bool RetainInstance { get; set; }

        public bool HasOptionsMenu
        {
            get { return hasOptionsMenu; }
            set
            {
                hasOptionsMenu = value;
                Activity?.InvalidateOptionsMenu();
            }
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    [Register("androidx/fragment/app/FragmentActivity")]
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        public virtual void OnAttachFragment(Fragment fragment)
        {
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        internal int ContainerId;
        internal Fragment Fragment;
        internal string Tag;
        internal bool ToBackStack;
        internal string Name;
        // Saved when the transaction runs, so that popping it restores the container.
        internal List<View> OldViews;
        internal List<Fragment> Removed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag = null)
        {
            ContainerId = containerViewId;
            Fragment = fragment;
            Tag = tag;
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            ToBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>
        /// Animations have nothing to show on a text screen.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        /// <summary>
        /// This stub always returns 0 and accepts a second commit of the same transaction. Android
        /// returns the back stack entry's id after AddToBackStack, a negative number otherwise, and
        /// throws on a second commit.
        /// </summary>
        public int Commit()
        {
            Phone.Current.Post(() => manager.Run(this));
            return 0;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        internal readonly List<Fragment> Added = new List<Fragment>();
        // Top of the stack first.
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => Added.Concat(backStack.SelectMany(t => t.Removed)).FirstOrDefault(f => f.Tag == tag);

        public void PopBackStack(string name, int flags)
        {
            Phone.Current.Post(() => PopBackStackImmediate(name, flags));
        }

        /// <summary>
        /// Pops the top entry; with a name, down to that entry, and with Inclusive that entry
        /// too (with no name, Inclusive empties the stack).
        /// </summary>
        internal bool PopBackStackImmediate(string name, int flags)
        {
            bool inclusive = (flags & (int)Android.App.PopBackStackFlags.Inclusive) != 0;
            int named = backStack.FindIndex(t => t.Name == name);
            int count = name == null ? (inclusive ? backStack.Count : Math.Min(1, backStack.Count)) : named < 0 ? 0 : named + (inclusive ? 1 : 0);
            for (int i = 0; i < count; i++)
            {
                var transaction = backStack[0];
                backStack.RemoveAt(0);
                var container = activity.FindViewById<ViewGroup>(transaction.ContainerId);
                Remove(transaction.Fragment);
                container.RemoveAllViews();
                transaction.OldViews.ForEach(container.AddView);
                transaction.Removed.ForEach(f => Add(f, transaction.ContainerId, f.Tag));
            }
            return count > 0;
        }

        internal void Run(FragmentTransaction transaction)
        {
            var container = activity.FindViewById<ViewGroup>(transaction.ContainerId);
            transaction.Removed = Added.Where(f => f.ContainerId == transaction.ContainerId).ToList();
            transaction.OldViews = container.Children.Where(v => transaction.Removed.All(f => f.View != v)).ToList();
            transaction.Removed.ForEach(Remove);
            // Unlike Android, which leaves views that no fragment owns in the container, this stub
            // clears them all; they come back only when this transaction is popped from the back
            // stack.
            container.RemoveAllViews();
            Add(transaction.Fragment, transaction.ContainerId, transaction.Tag);
            if (transaction.ToBackStack)
                backStack.Insert(0, transaction);
        }

        /// <summary>
        /// This stub calls no OnAttach and passes null for every saved state; OnCreate runs once
        /// per fragment object, but OnCreateView runs again each time the fragment is re-added
        /// after a pop.
        /// </summary>
        void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.Activity = activity;
            fragment.ContainerId = containerId;
            fragment.Tag = tag;
            Added.Add(fragment);
            activity.OnAttachFragment(fragment);
            if (!fragment.Created)
            {
                fragment.Created = true;
                fragment.OnCreate(null);
            }
            var container = activity.FindViewById<ViewGroup>(containerId);
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            if (fragment.View != null)
                container.AddView(fragment.View);
            if (activity.Started)
            {
                fragment.OnStart();
                fragment.OnResume();
            }
            activity.InvalidateOptionsMenu();
        }

        void Remove(Fragment fragment)
        {
            // This stub runs only OnDestroyView on removal; Android calls OnPause and OnStop
            // first, and also OnDestroy and OnDetach for a fragment not kept on the back stack.
            fragment.OnDestroyView();
            fragment.View = null;
            Added.Remove(fragment);
            activity.InvalidateOptionsMenu();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    [Register("androidx/appcompat/app/AppCompatActivity")]
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// This stub ignores the toolbar and only makes a fresh ActionBar, while Android shows the
        /// given toolbar as the action bar.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = new ActionBar();
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// The text screen shows no logo.
        /// </summary>
        public void SetDisplayUseLogoEnabled(bool useLogo)
        {
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context)
            {
            }
        }
    }
}
