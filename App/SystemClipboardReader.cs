using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Regularly reads the system clipboard and checks our copy buffer for updates. (Since Windows copy or paste are outside of our control).
/// </summary>
public class SystemClipboardReader : IDisposable
{
    public readonly ICoroutineRunner Coroutines;
    /// <summary>
    /// Polls about three times a second; the cached WaitForSeconds is reused so each loop allocates
    /// nothing.
    /// </summary>
    readonly WaitForSeconds Wait = new WaitForSeconds(0.33333334f);
    Coroutine _coroutine;
    
    public Feature Feature => Feature.Full;

    public SystemClipboardReader(ICoroutineRunner coroutines)
    {
        Coroutines = coroutines;
        _coroutine = Coroutines.StartCoroutine(CheckCopyPaste());
    }

    /// <summary>
    /// The runner may already be destroyed at shutdown, so StopCoroutine is only called while it
    /// still exists.
    /// </summary>
    public void Dispose()
    {
        if (_coroutine != null && !Coroutines.IsNullOrDestroyed())
        {
            Coroutines.StopCoroutine(_coroutine);
        }

        _coroutine = null;
    }

    /// <summary>
    /// Loops until stopped; the first read happens after one wait, not at once.
    /// </summary>
    IEnumerator CheckCopyPaste()
    {
        while (true)
        {
            yield return Wait;
            Clipboard.ReadCopyBuffer();
        }
    }
}
