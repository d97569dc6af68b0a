/*
 * Declares running an action as a Task, and yielding as an awaitable Task.
 */
using System;
using System.Threading.Tasks;

public interface ITaskRunner
{
    Task Run(Action task);
    Task Yield();
}
