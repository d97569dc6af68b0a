/*
 * Focuses the tab content for a fixed identifier, creating it if needed.
 */
using WinDocky;

public class SceneView
{
	public static void Open()
	{
		TabContentManager.Instance.GetOrCreateContentInstanceAndFocus("32a22be7-0e43-4644-9f26-a4777cc3c986", out _);
	}
}
