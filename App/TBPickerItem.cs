/*
 * Declares a Selectable subtype that adds no members of its own.
 */
using UnityEngine.UI;

public class TBPickerItem : Selectable
{
}
