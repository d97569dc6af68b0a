/*
 * Quits the application when the required Button on this object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public sealed class QuitButton : MonoBehaviour
{
    void Awake() => GetComponent<Button>().onClick.AddListener(Application.Quit);
}
