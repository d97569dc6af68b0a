/*
 * Concrete component that uses the inherited hover-scroll behaviour unchanged.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class HoverRevealText : HoverRevealTextBase
{
}
