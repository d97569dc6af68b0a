/*
 * Empty component that marks this canvas as the main canvas via IMainCanvas.
 */
using UnityEngine;

public class MainCanvas : MonoBehaviour, IMainCanvas
{
}
