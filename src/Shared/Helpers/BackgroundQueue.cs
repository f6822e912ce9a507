using System;
using System.Threading;
using System.Threading.Tasks;

namespace BraraNo.Shared.Helpers
{
    /// <summary>
    /// Runs queued actions one after the other on a pool thread, in the order they were queued. A
    /// failing action is logged and the next one still runs.
    /// </summary>
    public class BackgroundQueue
    {
        private readonly object _lock = new object();
        private Task _last = Task.CompletedTask;

        public Task QueueTask(Action action)
        {
            lock (_lock)
            {
                _last = _last.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Fehler in der Hintergrund-Warteschlange: " + ex.Message);
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                return _last;
            }
        }
    }
}
