// Stand-in for Il2CppInterop, which wraps the game's IL2CPP objects for managed code.
// Only what the mod reads: an object's native pointer and the struct array type.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long _next;

        /// <summary>Unique per object, as a native address would be.</summary>
        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Increment(ref _next) * 16);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppStructArray<T> where T : struct
    {
        readonly T[] _items;

        public Il2CppStructArray(T[] items) { _items = items; }

        public int Length => _items.Length;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }
    }
}
