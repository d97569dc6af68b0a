using System;
using System.Collections.Generic;
using System.Threading;

namespace Brimeto.Technology.TrimBim
{
  /// <summary>
  /// Implements a thread pool.
  /// </summary>
  public sealed class SimpleThreadPool : IDisposable
  {
    private class Payload
    {
      public Action<object> target;
      public object parameter;
    }

    private readonly object locker = new object();
    private readonly int minThreadCount;
    private readonly int maxThreadCount;

    private int totalThreadCount;
    private int waitingThreadCount;
    private int createdTasks;
    private int completedTasks;
    private readonly Queue<Payload> queue = new Queue<Payload>();
    private bool disposed;

    /// <summary>
    /// Creates a new instance of the ThreadPool class.
    /// </summary>
    /// <param name="minThreadCount">The minimum number of threads to keep running.</param>
    /// <param name="maxThreadCount">The maximum number of threads to spin off before waiting for existing threads to complete.</param>
    public SimpleThreadPool(int minThreadCount, int maxThreadCount)
    {
      if (minThreadCount < 0)
        throw new ArgumentOutOfRangeException("minThreadCount");

      if (maxThreadCount < 1 || maxThreadCount < minThreadCount)
        throw new ArgumentOutOfRangeException("maxThreadCount");

      this.minThreadCount = minThreadCount;
      this.maxThreadCount = maxThreadCount;
    }

    /// <summary>
    /// Jobs cannot be added once disposed, this method will wait for current threads to finish their code.
    /// </summary>
    public void Dispose()
    {
      while (true)
      {
        lock (locker)
        {
          if (disposed == false)
          {
            disposed = true;
            // Wakes every waiting thread so it sees disposed and exits; threads still running a
            // job exit after finishing it and the queue.
            Monitor.PulseAll(locker);
          }

          // poll until all threads have exited
          if (totalThreadCount == 0)
            break;
        }

        // Sleeps outside the lock so worker threads can acquire it and decrement totalThreadCount.
        Thread.Sleep(100);
      }
    }

    public bool IsCompleted()
    {
      lock (locker)
      {
        if (completedTasks == createdTasks)
          return true;
      }

      return false;
    }

    public bool IsCompleted(ref int progress)
    {
      lock (locker)
      {
        if (completedTasks == createdTasks)
          return true;

        // Integer percentage truncated down, e.g. 3 of 8 done gives 37. createdTasks is never zero
        // here, since equal counts return first.
        progress = (int)(((float)completedTasks / (float)createdTasks) * 100);
      }

      return false;
    }

    /// <summary>
    /// Executes a new action.
    /// </summary>
    /// <param name="action">A delegate that takes a parameter.</param>
    /// <param name="parameter">A parameter to pass to the action.</param>
    public void Execute(Action<object> action, object parameter)
    {
      if (action == null)
        throw new ArgumentNullException("action cannot be null");

      if (disposed)
        throw new ObjectDisposedException(GetType().FullName);

      // Counted outside the lock and before the job is queued, so a caller polling IsCompleted
      // never sees a submitted job as already finished.
      createdTasks++;

      // make a wrapper for the task
      var q = new Payload();
      q.target = action;
      q.parameter = parameter;

      lock (locker)
      {
        // if no threads waiting and pool is able to expand
        if (waitingThreadCount == 0 && totalThreadCount < maxThreadCount)
        {
          // Incremented under the lock before Start, so concurrent calls cannot exceed
          // maxThreadCount and Dispose sees the thread as running.
          totalThreadCount++;

          // spin up a new thread
          Thread thread = new Thread(new ParameterizedThreadStart(ThreadRun));
          thread.Priority = ThreadPriority.Normal;
          thread.Name = "Worker Thread " + totalThreadCount.ToString();
          thread.Start(q);
        }
        else
        {
          // add new task to the queue
          queue.Enqueue(q);

          // notify threads that data is available in queue
          Monitor.Pulse(locker);
        }
      }
    }

    /// <summary>
    /// A single thread runner.
    /// </summary>
    private void ThreadRun(object firstAction)
    {
      var q = (Payload)firstAction;
      // The first job is passed directly to the new thread and never enters the queue.
      firstAction = null;

      while (true)
      {
        // execute the task; a job that throws still counts as completed and the worker keeps serving the queue
        try { q.target(q.parameter); }
        catch (Exception) { }

        // mark task as completed
        lock (locker)
        {
          completedTasks++;

          // get the next task
          if (queue.Count == 0)
          {
            waitingThreadCount++;

            while (queue.Count == 0)
            {
              if (disposed)
              {
                totalThreadCount--;
                waitingThreadCount--;
                return; // thread complete
              }

              // A waiting thread above the minimum exits instead of sleeping, so the pool shrinks
              // back to minThreadCount once the queue drains; with a minimum of zero every idle
              // thread exits.
              if (totalThreadCount > minThreadCount)
              {
                totalThreadCount--;
                waitingThreadCount--;
                return; // thread exceeded
              }

              // Releases the lock while waiting; the loop rechecks the queue because a pulse may
              // find it empty again.
              Monitor.Wait(locker);
            }

            waitingThreadCount--;
          }

          // retrieve a task
          q = queue.Dequeue();
        }
      }
    }
  }
}
