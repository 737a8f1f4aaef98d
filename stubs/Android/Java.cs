// Stand-in for Android (Mono.Android): the Java object model, Java.Lang, Java.IO, Java.Util and Android.Runtime.
using System;
using System.Threading;
using Android.Runtime;

namespace Android.Runtime
{
    /// <summary>
    /// A managed object that stands for a Java object.
    /// </summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public static class Extensions
    {
        /// <summary>
        /// Every stand-in object is its own Java peer, so the cast is a plain type check.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance)
            where TResult : class, IJavaObject
        {
            return instance == null ? null : (TResult)instance;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Counts the calls; the stand-in has no library resources whose ids would need renumbering.
        /// </summary>
        public static int UpdateCount { get; private set; }

        public static void UpdateIdValues()
        {
            UpdateCount++;
        }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java-bound type. Strings and arrays converted to it keep their .NET value.
    /// </summary>
    public class Object : IJavaObject
    {
        private static long lastHandle;

        public Object()
        {
            this.Handle = new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            this.Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        /// <summary>
        /// The .NET value a converted string, number or array stands for.
        /// </summary>
        internal object Value { get; set; }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new Object { Value = value };
        }

        public static implicit operator Object(int value)
        {
            return new Integer(value);
        }

        public static implicit operator Object(Object[] value)
        {
            return value == null ? null : new Object { Value = value };
        }

        public static explicit operator string(Object value)
        {
            return value?.ToString();
        }

        public static explicit operator int(Object value)
        {
            return ((Integer)value).IntValue();
        }

        public override string ToString()
        {
            return this.Value is Array array
                ? "[" + string.Join(", ", (object[])array) + "]"
                : this.Value?.ToString() ?? this.GetType().FullName + "@" + this.Handle.ToString("x");
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A Java enum constant, known by its name.
    /// </summary>
    public abstract class Enum : Object
    {
        private readonly string name;

        protected Enum(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return this.name;
        }
    }

    public sealed class Integer : Object
    {
        public Integer(int value)
        {
            this.Value = value;
        }

        public int IntValue()
        {
            return (int)this.Value;
        }
    }

    /// <summary>
    /// The Java class of a managed type.
    /// </summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            this.Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }

        public override string ToString()
        {
            return "class " + this.Type.FullName;
        }
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    public class Thread : Object
    {
        public static void Sleep(long millis)
        {
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(millis));
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            this.Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(this.Path);

        /// <summary>
        /// Succeeds when the file exists; files on this machine are readable by their owner already.
        /// </summary>
        public bool SetReadable(bool readable)
        {
            return System.IO.File.Exists(this.Path) || System.IO.Directory.Exists(this.Path);
        }

        public override string ToString()
        {
            return this.Path;
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// A language and country; the device's default is the culture this machine runs in.
    /// </summary>
    public sealed class Locale : Java.Lang.Object
    {
        private Locale(string language, string country)
        {
            this.Language = language;
            this.Country = country;
        }

        public static Locale Default
        {
            get
            {
                var parts = System.Globalization.CultureInfo.CurrentUICulture.Name.Split('-');
                var country = parts.Length > 1 && parts[parts.Length - 1].Length == 2 ? parts[parts.Length - 1] : string.Empty;
                return new Locale(parts[0], country);
            }
        }

        public string Language { get; }

        public string Country { get; }

        public override string ToString()
        {
            return this.Country.Length == 0 ? this.Language : this.Language + "_" + this.Country;
        }
    }
}
