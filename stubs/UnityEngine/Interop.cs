// Stand-in for the interop runtime (Il2CppInterop, Il2CppSystem): engine objects carry a unique
// Pointer, arrays wrap managed arrays, and the managed class is the native class here, so class and
// field pointers are indexes into a list IL2CPP keeps.
using System.Collections;
using System.Reflection;

namespace Il2CppInterop.Runtime
{
    public static class IL2CPP
    {
        // A class or field pointer is its place in this list plus one, so zero stays "none".
        private static readonly List<MemberInfo> Known = new();

        internal static IntPtr PointerTo(MemberInfo item)
        {
            lock (Known)
            {
                int i = Known.IndexOf(item);
                if (i < 0) { Known.Add(item); i = Known.Count - 1; }
                return new IntPtr(i + 1);
            }
        }

        private static MemberInfo At(IntPtr pointer)
        {
            long i = pointer.ToInt64();
            lock (Known) return i > 0 && i <= Known.Count ? Known[(int)i - 1] : null;
        }

        /// <summary>The field of that name on the class, static or not, public or not; zero for none.</summary>
        public static IntPtr GetIl2CppField(IntPtr klass, string fieldName)
        {
            var field = (At(klass) as Type)?.GetField(fieldName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field == null ? IntPtr.Zero : PointerTo(field);
        }

        /// <summary>The runtime's field flags share their bits with FieldAttributes (static 0x0010, literal 0x0040).</summary>
        public static int il2cpp_field_get_flags(IntPtr field) => (int)((FieldInfo)At(field)).Attributes;
    }

    public static class Il2CppClassPointerStore<T>
    {
        public static IntPtr NativeClassPtr = IL2CPP.PointerTo(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    /// <summary>Managed classes are the engine's own classes here, so registering is a no-op.</summary>
    public static class ClassInjector
    {
        public static void RegisterTypeInIl2Cpp<T>() where T : class { }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next;
        /// <summary>Unique and never zero: a counter, since there is no native object behind it.</summary>
        public IntPtr Pointer { get; internal set; } = NewPointer();
        internal static IntPtr NewPointer() => new IntPtr(Interlocked.Increment(ref _next));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public abstract class Il2CppArrayBase<T> : IEnumerable<T>
    {
        protected readonly T[] Items;
        protected Il2CppArrayBase(T[] items) { Items = items ?? System.Array.Empty<T>(); }
        public int Length => Items.Length;
        public T this[int i] { get => Items[i]; set => Items[i] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
        public static implicit operator T[](Il2CppArrayBase<T> a) => a?.Items;
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }
        public Il2CppStructArray(T[] items) : base(items) { }
        public static implicit operator Il2CppStructArray<T>(T[] a) => a == null ? null : new Il2CppStructArray<T>(a);
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T> where T : class
    {
        public Il2CppReferenceArray(long size) : base(new T[size]) { }
        public Il2CppReferenceArray(T[] items) : base(items) { }
        public static implicit operator Il2CppReferenceArray<T>(T[] a) => a == null ? null : new Il2CppReferenceArray<T>(a);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>The game's own list type: a managed list here.</summary>
    public class List<T> : System.Collections.Generic.List<T> { }
}
