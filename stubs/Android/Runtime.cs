// Part of the Android stand-in: Android.Runtime (JNI handle ownership, JavaCast, the unhandled-exception raiser).
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Implemented by every object with a Java peer.</summary>
    public interface IJavaObject : IDisposable { }

    public static class Extensions
    {
        /// <summary>Casts the peer to another bound type; here the managed object already is that type.</summary>
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
        {
            if (instance == null) return null;
            if (instance is T t) return t;
            throw new InvalidCastException($"{instance.GetType().FullName} cannot be cast to {typeof(T).FullName}");
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Offers an exception that escaped the UI loop to the app's handlers; true when one handled it.</summary>
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}
