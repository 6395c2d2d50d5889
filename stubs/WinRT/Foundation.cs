// Stand-in for the Windows Runtime Bluetooth LE API on machines without one: the async
// operations and event handlers of Windows.Foundation, and the byte buffers of
// Windows.Storage.Streams with the extensions that .NET Framework keeps for them.
using System;
using System.Threading;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    /// <summary>
    /// Canceled is missing here; the real enum also has it.
    /// </summary>
    public enum AsyncStatus
    {
        Started,
        Completed,
        Error,
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    /// <summary>
    /// Runs its work on a pool thread and reports through Completed; a handler set after the work
    /// has ended runs at once.
    /// </summary>
    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly object sync = new object();
        private AsyncOperationCompletedHandler<TResult> completed;
        private TResult result;
        private Exception error;

        public AsyncStatus Status { get; private set; }

        public AsyncOperation(Func<TResult> work)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                var status = AsyncStatus.Completed;
                try
                {
                    result = work();
                }
                catch (Exception e)
                {
                    error = e;
                    status = AsyncStatus.Error;
                }
                AsyncOperationCompletedHandler<TResult> handler;
                lock (sync)
                {
                    Status = status;
                    handler = completed;
                }
                handler?.Invoke(this, status);
            });
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return completed; }
            set
            {
                lock (sync)
                {
                    // Setting the handler again replaces it here, where WinRT lets Completed be
                    // set only once.
                    completed = value;
                    if (Status == AsyncStatus.Started)
                    {
                        return;
                    }
                }
                value(this, Status);
            }
        }

        public TResult GetResults()
        {
            if (Status != AsyncStatus.Completed)
            {
                throw new InvalidOperationException("The operation has not completed.", error);
            }
            return result;
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    internal class Buffer : IBuffer
    {
        internal readonly byte[] Data;

        internal Buffer(byte[] data)
        {
            Data = data;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source)
        {
            return (byte[])((global::Windows.Storage.Streams.Buffer)source).Data.Clone();
        }

        public static IBuffer AsBuffer(this byte[] source)
        {
            // Copies the array, unlike .NET's AsBuffer, which wraps it so that later changes to
            // the array show through the buffer.
            return new global::Windows.Storage.Streams.Buffer((byte[])source.Clone());
        }
    }
}
