// Stand-in for Android.Runtime (Mono.Android): Java object handles, casts, the unhandled-exception
// hook and the attributes the code and its generated files use.
using System;

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
        {
            if (instance == null)
            {
                return null;
            }
            if (instance is T cast)
            {
                return cast;
            }
            throw new InvalidCastException("Unable to convert instance of type '" + instance.GetType().FullName + "' to type '" + typeof(T).FullName + "'.");
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Offers an exception that escaped app code to the handlers; true when one handled it.</summary>
        internal static bool Raise(Exception exception)
        {
            EventHandler<RaiseThrowableEventArgs> handlers = UnhandledExceptionRaiser;
            if (handlers == null)
            {
                return false;
            }
            var args = new RaiseThrowableEventArgs(exception);
            handlers(null, args);
            return args.Handled;
        }

        internal static void Reset()
        {
            UnhandledExceptionRaiser = null;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
        public GeneratedEnumAttribute() { }
    }

    /// <summary>Names the app's Resource class; the stand-in finds resource ids through it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}
