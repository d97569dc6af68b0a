/*
 * Opens or focuses the tab content with a fixed id and returns its SearchSetEditor component.
 */
using Deets;
using WinDocky;

public class SearchSetsTab
{
  public static SearchSetEditor Open()
  {
    TabContentManager.Instance.GetOrCreateContentInstanceAndFocus("6b6c05a4-555c-45a9-8c3f-a44e3ed88463", out TabContent content);
    return content.GetComponent<SearchSetEditor>();
  }
}
