// Stand-in of Android.Widget, Android.Webkit, AndroidX.AppCompat.Widget, Material's bottom
// navigation and PhotoView: views that keep their text, image, rows and items for the phone's
// text screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    [Register("android/widget/TextView")]
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";

        public Typeface Typeface { get; set; }

        public JustificationMode JustificationMode { get; set; }

        /// <summary>
        /// Sizes are not drawn on a text screen.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString() ?? "";
        }

        internal override void Inflate(Func<string, string> attribute)
        {
            base.Inflate(attribute);
            Text = attribute("text") ?? Text;
        }

        public sealed class BufferType : Java.Lang.Object
        {
            public static readonly BufferType Normal = new BufferType();
            public static readonly BufferType Spannable = new BufferType();
        }
    }

    [Register("android/widget/Button")]
    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    [Register("android/widget/ImageView")]
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        internal Bitmap Bitmap;

        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;

        /// <summary>
        /// Scaling and sizes are not drawn on a text screen.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        public void SetMaxHeight(int maxHeight)
        {
        }

        public void SetMaxWidth(int maxWidth)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();
        }
    }

    [Register("android/widget/LinearLayout")]
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    [Register("android/widget/FrameLayout")]
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public interface IListAdapter : IJavaObject
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual long GetItemId(int position) => position;

        public virtual int GetItemViewType(int position) => 0;

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly IList objects;

        public ArrayAdapter(Context context, int resource) : this(context, resource, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, IList objects)
        {
            Context = context;
            this.objects = objects;
        }

        public Context Context { get; }

        public override int Count => objects.Count;

        /// <summary>
        /// The resource and convertView are ignored and each call makes a new TextView, whereas
        /// Android's ArrayAdapter inflates the given resource and reuses convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(Context) { Text = objects[position]?.ToString() };
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(int position)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
            return ItemClick != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    /// <summary>
    /// Builds one row per adapter item when its adapter is set and when the adapter's data changes.
    /// </summary>
    [Register("android/widget/ListView")]
    public class ListView : AdapterView
    {
        IListAdapter adapter;

        public ListView(Context context) : base(context)
        {
        }

        public bool TextFilterEnabled { get; set; }

        public IListAdapter Adapter
        {
            get { return adapter; }
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= BuildRows;
                adapter = value;
                if (adapter is BaseAdapter current)
                    current.Changed += BuildRows;
                BuildRows();
            }
        }

        /// <summary>
        /// Every row is built at once with no convertView, while Android's ListView builds only the
        /// visible rows and recycles them.
        /// </summary>
        void BuildRows()
        {
            RemoveAllViews();
            for (int position = 0; adapter != null && position < adapter.Count; position++)
                AddView(adapter.GetView(position, null, this));
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The duration and the context are ignored here.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Current.ShowToast(text);
    }
}

namespace Android.Webkit
{
    [Register("android/webkit/WebView")]
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context)
        {
        }

        internal string Text = "";

        /// <summary>
        /// Shows the page's text, as a reader sees it.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Text = Html.ToText(data);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    [Register("androidx/appcompat/widget/Toolbar")]
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    [Register("androidx/appcompat/widget/SearchView")]
    public class SearchView : Android.Widget.LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
            // Only the close button is built as a child here; Android's SearchView also holds the
            // text field and its other buttons.
            var closeButton = new Android.Widget.ImageView(context) { Id = Phone.Current.IdOf("Id", "search_close_btn") };
            closeButton.Click += (sender, e) =>
            {
                if (Query.Length > 0)
                    SetQuery("", false);
                else
                    Close?.Invoke(this, new CloseEventArgs());
            };
            AddView(closeButton);
        }

        public string Query { get; private set; } = "";

        public string QueryHint { get; set; }

        public bool Iconified { get; set; } = true;

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<CloseEventArgs> Close;

        /// <summary>
        /// The submit flag is ignored and no submit event is raised, whereas Android also submits
        /// the query when it is true.
        /// </summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(Query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(string newText)
            {
                NewText = newText;
            }

            public string NewText { get; }
        }

        public class CloseEventArgs : EventArgs
        {
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public static class LabelVisibilityMode
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilityLabeled = 1;
    }

    /// <summary>
    /// Builds an item view per item of its app:menu, with the item's id.
    /// </summary>
    [Register("com/google/android/material/bottomnavigation/BottomNavigationView")]
    public class BottomNavigationView : global::Android.Widget.FrameLayout
    {
        public BottomNavigationView(Context context) : base(context)
        {
            AddView(new BottomNavigationMenuView(context));
        }

        public int LabelVisibilityMode { get; set; } = Google.Android.Material.BottomNavigation.LabelVisibilityMode.LabelVisibilityAuto;

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        internal override void Inflate(Func<string, string> attribute)
        {
            base.Inflate(attribute);
            var menu = new Menu();
            var name = attribute("menu");
            // A BottomNavigationView without an app:menu attribute throws here, since name is
            // null; Android builds it with no items.
            new MenuInflater(Context).Inflate(Phone.Current.IdOf("Menu", name.Substring(name.IndexOf('/') + 1)), menu);
            menu.Items.ForEach(item => ((ViewGroup)GetChildAt(0)).AddView(new BottomNavigationItemView(Context, item)));
            menu.Items.FirstOrDefault()?.IsChecked = true;
        }

        internal IEnumerable<BottomNavigationItemView> Items => ((ViewGroup)GetChildAt(0)).Children.OfType<BottomNavigationItemView>();

        /// <summary>
        /// A handler cannot refuse the selection here and the item is always checked, while Android
        /// leaves it unchecked when the listener returns false.
        /// </summary>
        internal void Select(BottomNavigationItemView itemView)
        {
            NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(itemView.ItemData));
            foreach (var item in Items)
                item.SetChecked(item == itemView);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
        }
    }

    public class BottomNavigationMenuView : ViewGroup
    {
        public BottomNavigationMenuView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The items are not laid out on a text screen.
        /// </summary>
        public void UpdateMenuView()
        {
        }
    }

    public class BottomNavigationItemView : global::Android.Widget.FrameLayout
    {
        readonly MenuItem item;

        internal BottomNavigationItemView(Context context, MenuItem item) : base(context)
        {
            this.item = item;
            Id = item.ItemId;
        }

        public IMenuItem ItemData => item;

        public void SetTitle(string title) => item.Title = title;

        public void SetChecked(bool isChecked) => item.IsChecked = isChecked;

        /// <summary>
        /// Labels are always printed on a text screen.
        /// </summary>
        public void SetLabelVisibilityMode(int mode)
        {
        }
    }
}

namespace ImageViews.Photo
{
    [Register("com/github/chrisbanes/photoview/PhotoView")]
    public class PhotoView : Android.Widget.ImageView
    {
        public PhotoView(Context context) : base(context)
        {
        }
    }
}
