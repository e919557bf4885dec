// Stand-in of Java.Lang, Java.IO and Android.Runtime as Xamarin.Android binds them: managed
// objects only, with no Java VM behind them.
using System;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Class : Object
    {
        readonly Type type;

        public Class(Type type)
        {
            this.type = type;
        }

        public Reflect.Field GetDeclaredField(string name)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field == null)
                throw new NoSuchFieldException(name);
            return new Reflect.Field(field);
        }
    }

    public class NoSuchFieldException : System.Exception
    {
        public NoSuchFieldException(string name) : base(name)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        readonly FieldInfo field;

        internal Field(FieldInfo field)
        {
            this.field = field;
        }

        public bool Accessible { get; set; }

        public void SetBoolean(Java.Lang.Object obj, bool value)
        {
            // This stub looks only at Accessible and whether the field is public, and throws
            // FieldAccessException; Java checks access against the caller and throws
            // IllegalAccessException.
            if (!Accessible && !field.IsPublic)
                throw new FieldAccessException(field.Name);
            field.SetValue(obj, value);
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            // GetFullPath resolves "." and ".." segments, while Java's getAbsolutePath keeps them
            // as written.
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>
    /// The Java class name a managed type stands for; the layout inflater finds views by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Library resource ids are already final in an app built as one piece.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
        }
    }
}
