// Stand-in of Android.Views and Android.Views.InputMethods: views kept as a tree of managed
// objects, layouts and menus read from the app's resource XML. Nothing is drawn: the phone prints
// the tree as text, so sizes and keyboards have no effect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Register("android/view/View")]
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        internal ViewGroup Parent;

        public View RootView => Parent == null ? this : Parent.RootView;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// No window: the text screen has no keyboard to bind to one.
        /// </summary>
        public IBinder WindowToken => null;

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// Any visible view takes focus here; Android also returns false for a view that is not
        /// focusable, which this stub never checks.
        /// </summary>
        public bool RequestFocus() => Visibility == ViewStates.Visible;

        /// <summary>
        /// FindViewById(-1) finds the first view without an id here, since Id starts at -1; Android
        /// returns null for NO_ID.
        /// </summary>
        public virtual View FindViewById(int id) => Id == id ? this : null;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>
        /// Sizes are not laid out on a text screen.
        /// </summary>
        public void SetMinimumHeight(int minHeight)
        {
        }

        public void SetMinimumWidth(int minWidth)
        {
        }

        /// <summary>
        /// Takes the attributes of the view's layout element.
        /// </summary>
        internal virtual void Inflate(Func<string, string> attribute)
        {
            var visibility = attribute("visibility");
            if (visibility != null)
                Visibility = Enum.Parse<ViewStates>(visibility, true);
        }
    }

    [Register("android/view/ViewGroup")]
    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => Children.Count;

        /// <summary>
        /// A negative index throws here, while Android's getChildAt returns null for any index out
        /// of range.
        /// </summary>
        public View GetChildAt(int index) => index < Children.Count ? Children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveAllViews()
        {
            Children.ForEach(child => child.Parent = null);
            Children.Clear();
        }

        public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(child => child.FindViewById(id)).FirstOrDefault(found => found != null);

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(Phone.Current.ReadResource("Layout", resource));
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        View Build(XElement element)
        {
            var view = (View)Activator.CreateInstance(Phone.Current.ViewType(element.Name.LocalName), context);
            string attribute(string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
            var id = attribute("id");
            if (id != null)
                view.Id = Phone.Current.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            view.Inflate(attribute);
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child));
            return view;
        }
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        string Title { get; }
        bool IsChecked { get; }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
        public bool IsChecked { get; set; }
    }

    class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        /// <summary>
        /// The group and order are dropped and items stay in the order added, whereas Android
        /// places items by their order value.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem { ItemId = itemId, Title = title };
            Items.Add(item);
            return item;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in Phone.Current.ReadResource("Menu", menuRes).Elements())
            {
                string attribute(string name) => item.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
                var id = attribute("id");
                // The title is the attribute's raw text, so a @string reference stays unresolved,
                // unlike Android, which resolves it.
                menu.Add(0, id == null ? 0 : Phone.Current.IdOf("Id", id.Substring(id.IndexOf('/') + 1)), 0, attribute("title"));
            }
        }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Every display reports a fixed 1080 by 1920 here, whatever size Android would measure.
        /// </summary>
        public void GetSize(Android.Graphics.Point outSize)
        {
            outSize.X = 1080;
            outSize.Y = 1920;
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// The text screen shows no soft keyboard, so there is none to hide.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace AndroidX.AppCompat.View
{
    public class SupportMenuInflater : Android.Views.MenuInflater
    {
        public SupportMenuInflater(Android.Content.Context context) : base(context)
        {
        }
    }
}
