/*
 * Runs each action on the thread pool through Task.Run, and yields through Task.Yield.
 */
using System.Threading.Tasks;

using System;

using UnityEngine;


public class BackgroundTaskRunner : ITaskRunner
{
    public Task Run(Action task)
    {
        return Task.Run(task);
    }
    public async Task Yield()
    {
        await Task.Yield();
    }
}
