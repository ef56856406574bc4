// Stand-in for the Unity.Collections and Unity.Jobs packages: NativeArray over a managed array, and jobs that run at once when scheduled.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] m_array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator <= Allocator.None)
                throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            m_array = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array, m_array, array.Length);
        }

        public bool IsCreated => m_array != null;
        public int Length => Checked.Length;

        T[] Checked
        {
            get
            {
                if (m_array == null)
                    throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
                return m_array;
            }
        }

        public T this[int index]
        {
            get => Checked[index];
            set => Checked[index] = value;
        }

        public void Dispose()
        {
            if (m_array == null)
                throw new ObjectDisposedException("The NativeArray is already disposed");
            m_array = null;
        }

        public T[] ToArray()
        {
            return (T[])Checked.Clone();
        }

        public void CopyFrom(T[] array)
        {
            if (array.Length != Length)
                throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array, m_array, array.Length);
        }

        public void CopyTo(T[] array)
        {
            if (array.Length != Length)
                throw new ArgumentException("source and destination length must be the same");
            Array.Copy(m_array, array, array.Length);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)Checked).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Unity.Jobs
{
    // every job has run by the time it is scheduled, so a handle is always complete
    public struct JobHandle
    {
        public bool IsCompleted => true;

        public void Complete()
        {
        }
    }

    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }

        public static void Run<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
                jobData.Execute(i);
            return default;
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
                jobData.Execute(i);
        }
    }
}
