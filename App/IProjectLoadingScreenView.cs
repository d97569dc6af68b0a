using System;

/// <summary>
/// The screen shown while a project loads, with its status and progress.
/// </summary>
public interface IProjectLoadingScreenView
{
    /// <summary>
    /// The screen that woke last, for installers that bind it in other scenes.
    /// </summary>
    static IProjectLoadingScreenView Current { get; set; }

    /// <summary>
    /// Raised with true when the screen shows and false when it hides.
    /// </summary>
    event Action<bool> OnShowHide;

    void Show(ProjectLoadingScreenData data);
    void Hide();

    /// <summary>
    /// Returns false while the screen is hidden.
    /// </summary>
    bool TryGetData(out ProjectLoadingScreenData data);
}
