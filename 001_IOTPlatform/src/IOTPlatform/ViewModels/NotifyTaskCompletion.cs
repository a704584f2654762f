/*
 * Wraps a task so bindings can read its result: Result stays default until the task runs to
 * completion, and one PropertyChanged for Result is raised when a still-running task ends, whether
 * it succeeded, failed or was cancelled.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace IOTPlatform.ViewModels
{
    /// <summary>
    /// 异步加载的结果，加载完成后通知绑定
    /// </summary>
    public class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
            // A task already finished here raises no event, since its Result is readable at once.
            if (!task.IsCompleted)
            {
                _ = WatchTaskAsync(task);
            }
        }

        public Task<TResult> Task { get; }

        public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default(TResult);

        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                // Faults are swallowed so the notification still fires.
                await task;
            }
            catch (Exception)
            {
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
        }
    }
}
