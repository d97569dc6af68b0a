using UnityEngine;

/// <summary>
/// Contains extension methods for <see cref="IPopupView"/>.<br/>    
/// <br/>
/// 
/// Since there are many low-level <see cref="MonoBehaviour"/>
/// implementations of <see cref="IPopupView"/>, prefer these into obj.methods(), as
/// static methods are easier to track in intelliJ.<br/>
/// </summary>
public static class ViewExtensions
{
  /// <summary>
  /// Prefer to use <see cref="IPopupView.Show()"/> or <see cref="IPopupView.Hide()"/> in most cases.
  /// However, sometimes you simply need to show/hide an <see cref="IPopupView"/> via a value.
  /// </summary>
  public static void SetVisible(this IPopupView view, bool show)
  {
    if (show)
    {
      view.Show();
    }
    else
    {
      view.Hide();
    }
  }
}
