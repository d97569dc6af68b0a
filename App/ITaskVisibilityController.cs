/*
 * Declares a disposable source of a no-argument AfterUpdateLists notification.
 */
using System;

public interface ITaskVisibilityController : IDisposable
{
    event Action AfterUpdateLists;
}
