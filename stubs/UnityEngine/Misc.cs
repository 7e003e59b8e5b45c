// Stand-in for UnityEngine's AsyncOperation, UnityException and Profiler, and Unity.Collections' NativeArray (managed memory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class AsyncOperation
    {
        static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

        readonly int m_Frames;
        int m_Elapsed;
        Action m_OnDone;
        Action<AsyncOperation> m_Completed;

        // Stand-in: done after that many frames of the engine loop, then onDone runs once.
        public AsyncOperation(int frames, Action onDone)
        {
            m_Frames = Math.Max(0, frames);
            m_OnDone = onDone;
            allowSceneActivation = true;
            if (m_Frames == 0) Finish();
            else s_Pending.Add(this);
        }

        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; }

        // As in the engine, a handler added after completion runs at once.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal static void EngineTick()
        {
            foreach (AsyncOperation op in s_Pending.ToArray())
            {
                if (op.m_Elapsed < op.m_Frames) op.m_Elapsed++;
                float p = (float)op.m_Elapsed / op.m_Frames;
                // Held at 0.9 until activation is allowed, as scene loads are.
                if (!op.allowSceneActivation) op.progress = Math.Min(p, 0.9f);
                else if (op.m_Elapsed < op.m_Frames) op.progress = p;
                else
                {
                    s_Pending.Remove(op);
                    op.Finish();
                }
            }
        }

        void Finish()
        {
            isDone = true;
            progress = 1f;
            Action done = m_OnDone;
            m_OnDone = null;
            try
            {
                if (done != null) done();
                if (m_Completed != null) m_Completed(this);
            }
            catch (Exception e) { Debug.LogException(e); }
            m_Completed = null;
        }
    }
}

namespace UnityEngine.Profiling
{
    // Managed heap figures stand in for the engine's allocator.
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }

        public static long GetTotalReservedMemoryLong()
        {
            return Math.Max(GC.GetTotalMemory(false), GC.GetGCMemoryInfo().TotalCommittedBytes);
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    // Bytes on the managed heap stand in for native memory, so a texture can hand out a view of its own pixels.
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        static readonly int s_Size = Unsafe.SizeOf<T>();

        byte[] m_Bytes;
        int m_Length;

        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be >= 0");
            m_Bytes = new byte[length * s_Size];
            m_Length = length;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator) { Copy(array, this); }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator) { Copy(array, this); }

        // Engine side: a view over bytes someone else owns (a texture's pixels).
        internal NativeArray(byte[] bytes)
        {
            m_Bytes = bytes;
            m_Length = bytes.Length / s_Size;
        }

        public int Length { get { return m_Length; } }
        public bool IsCreated { get { return m_Bytes != null; } }

        Span<T> Items
        {
            get
            {
                if (m_Bytes == null) throw new ObjectDisposedException("NativeArray", "The NativeArray has been deallocated.");
                return MemoryMarshal.Cast<byte, T>(new Span<byte>(m_Bytes, 0, m_Length * s_Size));
            }
        }

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        public void Dispose()
        {
            m_Bytes = null;
            m_Length = 0;
        }

        public T[] ToArray() { return Items.ToArray(); }
        public void CopyFrom(T[] array) { Copy(array, this); }
        public void CopyFrom(NativeArray<T> array) { Copy(array, this); }
        public void CopyTo(T[] array) { Copy(this, array); }
        public void CopyTo(NativeArray<T> array) { Copy(this, array); }

        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)ToArray()).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public static void Copy(NativeArray<T> src, NativeArray<T> dst) { Same(src.Length, dst.Length); Copy(src, 0, dst, 0, src.Length); }
        public static void Copy(T[] src, NativeArray<T> dst) { Same(src.Length, dst.Length); Copy(src, 0, dst, 0, src.Length); }
        public static void Copy(NativeArray<T> src, T[] dst) { Same(src.Length, dst.Length); Copy(src, 0, dst, 0, src.Length); }
        public static void Copy(NativeArray<T> src, NativeArray<T> dst, int length) { Copy(src, 0, dst, 0, length); }
        public static void Copy(T[] src, NativeArray<T> dst, int length) { Copy(src, 0, dst, 0, length); }
        public static void Copy(NativeArray<T> src, T[] dst, int length) { Copy(src, 0, dst, 0, length); }

        public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
        {
            src.Items.Slice(srcIndex, length).CopyTo(dst.Items.Slice(dstIndex, length));
        }

        public static void Copy(T[] src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
        {
            new ReadOnlySpan<T>(src, srcIndex, length).CopyTo(dst.Items.Slice(dstIndex, length));
        }

        public static void Copy(NativeArray<T> src, int srcIndex, T[] dst, int dstIndex, int length)
        {
            src.Items.Slice(srcIndex, length).CopyTo(new Span<T>(dst, dstIndex, length));
        }

        static void Same(int a, int b)
        {
            if (a != b) throw new ArgumentException("source and destination length must be the same");
        }
    }
}
