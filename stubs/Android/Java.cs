// Part of the Android stand-in: the Java interop types (Java.Lang, Java.IO, Java.Interop) and the
// Java namespaces the app only imports.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Root of the Java-side hierarchy: a managed object standing in for a Java peer.</summary>
    public class Object : IJavaObject, IDisposable
    {
        public Object() { }

        public Class Class => new Class(GetType());

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }

        // Boxes a value the way Xamarin wraps it in a Java object.
        internal object Boxed;
        public static implicit operator Object(int value) => new Object { Boxed = value };
        public static implicit operator Object(bool value) => new Object { Boxed = value };
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static explicit operator int(Object value) => Convert.ToInt32(value.Boxed);

        public override string ToString() => Boxed != null ? Convert.ToString(Boxed, System.Globalization.CultureInfo.InvariantCulture) : GetType().FullName;
        public override bool Equals(object obj) => Boxed != null && obj is Object o ? Equals(Boxed, o.Boxed) : base.Equals(obj);
        public override int GetHashCode() => Boxed != null ? Boxed.GetHashCode() : base.GetHashCode();
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        public String(string value) { Boxed = value; }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public sealed class Class : Object
    {
        internal Class(Type type) { Type = type; }
        internal Type Type { get; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name) { }
    }
}

// Namespaces the app imports without using a member: one placeholder type each.
namespace Java.Util { public static class NamespacePlaceholder { } }
namespace Java.Security { public static class NamespacePlaceholder { } }
namespace Java.Nio.Channels { public static class NamespacePlaceholder { } }
namespace Javax.Net.Ssl { public static class NamespacePlaceholder { } }
