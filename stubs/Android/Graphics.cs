// Stand-in of Android.Graphics, Android.Text and Android.Util: bitmaps know their size from the PNG
// header, typefaces come from the app's assets, HTML is turned into the text a reader sees.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content.Res;

namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }
}

namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        Typeface()
        {
        }

        /// <summary>
        /// Throws for a missing asset, as Android does.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            using (mgr.Open(path))
                return new Typeface();
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public static class BitmapFactory
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Reads the PNG's width and height from its header; null for a missing or unreadable file.
        /// </summary>
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
                return null;
            var header = new byte[24];
            using (var stream = File.OpenRead(pathName))
            {
                // Any file that is not a PNG gives null in this stub, while Android's
                // BitmapFactory also decodes formats such as JPEG, GIF and WebP; only the size is
                // read here, never the pixels.
                if (stream.Read(header, 0, header.Length) < header.Length || !header.Take(8).SequenceEqual(Signature))
                    return null;
            }
            int readInt(int offset) => (header[offset] << 24) | (header[offset + 1] << 16) | (header[offset + 2] << 8) | header[offset + 3];
            return new Bitmap(readInt(16), readInt(20));
        }
    }

    public class Point : Java.Lang.Object
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    [Flags]
    public enum FromHtmlOptions
    {
        OptionUseCssColors = 256,
    }

    public enum JustificationMode
    {
        None = 0,
        InterWord = 1,
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => new Spanned(ToText(source));

        /// <summary>
        /// The flags are ignored in this stub, and the result is plain text with none of the style
        /// or link spans that Android keeps.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => FromHtml(source);

        /// <summary>
        /// The text without tags, head or style; br and p start new lines.
        /// </summary>
        internal static string ToText(string html)
        {
            var text = Regex.Replace(html ?? "", @"<(head|style|script)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</?p\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return string.Join("\n", text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }

        class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;

            public Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }
    }
}

namespace Android.Text.Method
{
    public class LinkMovementMethod : Java.Lang.Object
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Sp = 2,
    }

    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}
