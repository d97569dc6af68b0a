/*
 * Concrete prefab database for tab content that can be created as an asset from the editor's
 * create menu.
 */
using UnityEngine;

namespace WinDocky
{
	[CreateAssetMenu(menuName = nameof(WinDocky) + "/Tab Content Database")]
	public class TabContentDatabase : PrefabDatabase<TabContent>
	{
	}
}
