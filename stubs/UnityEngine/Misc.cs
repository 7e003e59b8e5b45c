// Stand-in for UnityEngine's AsyncOperation, UnityException and Profiler, and Unity.Collections' NativeArray (managed memory).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class AsyncOperation
    {
        static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

        readonly int m_Frames;
        int m_Elapsed;
        Action m_OnDone;

        // Stand-in: done after that many frames of the engine loop, then onDone runs once.
        public AsyncOperation(int frames, Action onDone)
        {
            m_Frames = frames;
            m_OnDone = onDone;
            s_Pending.Add(this);
        }

        public bool isDone { get; private set; }
        public float progress { get; private set; }

        internal static void EngineTick()
        {
            foreach (AsyncOperation op in s_Pending.ToArray())
            {
                if (op.m_Elapsed < op.m_Frames) op.m_Elapsed++;
                float p = (float)op.m_Elapsed / op.m_Frames;
                if (op.m_Elapsed < op.m_Frames) op.progress = p;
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
            }
            catch (Exception e) { Debug.LogException(e); }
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
    // Bytes on the managed heap stand in for native memory, so a texture can hand out a view of its own pixels.
    public struct NativeArray<T> where T : struct
    {
        static readonly int s_Size = Unsafe.SizeOf<T>();

        byte[] m_Bytes;
        int m_Length;

        // Engine side: a view over bytes someone else owns (a texture's pixels).
        internal NativeArray(byte[] bytes)
        {
            m_Bytes = bytes;
            m_Length = bytes.Length / s_Size;
        }

        Span<T> Items
        {
            get
            {
                return MemoryMarshal.Cast<byte, T>(new Span<byte>(m_Bytes, 0, m_Length * s_Size));
            }
        }

        public static void Copy(T[] src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
        {
            new ReadOnlySpan<T>(src, srcIndex, length).CopyTo(dst.Items.Slice(dstIndex, length));
        }
    }
}
