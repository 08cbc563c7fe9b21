// Stand-in for Unity.Collections and Unity.Jobs (Unity engine): NativeArray over a managed array, JobHandle already complete.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        /// <summary>
        /// The allocator is ignored, and the items live in a managed array; Unity allocates native
        /// memory with it.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            items = new T[length];
        }

        public int Length => items?.Length ?? 0;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Dispose()
        {
            items = null;
        }
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete()
        {
        }
    }
}
