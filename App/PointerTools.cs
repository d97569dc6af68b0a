/*
 * Holds the single global pointer tool; switching tools needs the current one to accept TryCancel.
 */
using System;

public static class PointerTools
{
    private static IPointerTool _currentTool;

    public static IPointerTool CurrentTool
    {
        get => _currentTool;
        private set
        {
            // Replacing the tool drops the old tool's cancel listeners.
            _currentTool?.RemoveToolCancelledListeners();
            _currentTool = value;
        }
    }

    public static void TrySelectTool(Action onCancelTool, Func<IPointerTool> onSuccessNextTool, Action onFailure)
    {
        TryCancelTool(NewTool, onFailure);
        // Runs only after the cancel succeeds, so onCancelTool subscribes only to the tool that
        // becomes current.
        IPointerTool NewTool()
        {
            var newTool = onSuccessNextTool.Invoke();
            if (newTool != null)
            {
                newTool.OnToolCancelled += onCancelTool;
            }
            return newTool;
        }
    }

    public static void TryCancelTool(Func<IPointerTool> onSuccessNextTool, Action onFailure)
    {
        if (_currentTool is null || _currentTool.TryCancel())
        {
            CurrentTool = onSuccessNextTool.Invoke();
        }
        else
        {
            onFailure?.Invoke();
        }
    }

    public static void ReleaseCurrentTool(IPointerTool tool)
    {
        // A stale release from a tool that is no longer current is ignored, so it cannot clear a
        // newer tool.
        if (tool == null || _currentTool != tool)
            return;
        CurrentTool = null;
    }

    public static void ForceReleaseTool()
    {
        CurrentTool = null;
    }
}
