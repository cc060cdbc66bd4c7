// Stand-in for System.Runtime.WindowsRuntime.dll (WindowsRuntimeSystemExtensions): awaiting a
// Windows Runtime asynchronous operation through a Task.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            TaskCompletionSource<TResult> tcs = new TaskCompletionSource<TResult>();
            source.Completed = (operation, status) =>
            {
                switch (status)
                {
                    case AsyncStatus.Completed:
                        tcs.TrySetResult(operation.GetResults());
                        break;
                    case AsyncStatus.Canceled:
                        tcs.TrySetCanceled();
                        break;
                    default:
                        tcs.TrySetException(operation.ErrorCode);
                        break;
                }
            };
            return tcs.Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
