/*
 * Hides its own game object on Awake when no TabContentManager instance exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    public class WindockyLayoutCheck : MonoBehaviour
    {
        protected virtual void Awake()
        {
            if (TabContentManager.Instance == null)
                gameObject.SetActive(false);
        }
    }
}
