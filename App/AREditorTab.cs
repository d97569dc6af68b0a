/*
 * Opens the editor's tab, or focuses it if it exists, through the shared tab content manager.
 */
using UnityEngine;
using WinDocky;

public class AREditorTab
{
  public static void Open()
  {
    TabContentManager.Instance.GetOrCreateContentInstanceAndFocus("53066e4b-9e5e-4dec-bc35-ceb96b6b94bf", out TabContent tabContent);
  }
}
