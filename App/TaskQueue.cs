using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Runs queued tasks at most maxConcurrent at a time; the rest wait their turn in order.
/// </summary>
public class TaskQueue
{
    private readonly SemaphoreSlim _semaphore;

    public TaskQueue(int maxConcurrent)
    {
        _semaphore = new SemaphoreSlim(maxConcurrent);
    }

    public async Task<T> Enqueue<T>(Func<Task<T>> taskGenerator)
    {
        await _semaphore.WaitAsync();
        try
        {
            return await taskGenerator();
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
