/*
 * Exposes a single OnAuthenticated event for login listeners.
 */
using System;

public interface ILoginController
{
    event Action OnAuthenticated;
}
