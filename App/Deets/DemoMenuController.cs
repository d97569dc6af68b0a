/*
 * Builds ItemCount demo items each time the component is enabled, taking icons from Icons in turn.
 * Each item's description changes are hooked to a log line, and the list is handed to Menu. On
 * disable it logs every item's current contents.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Deets
{
    public class DemoMenuController : MonoBehaviour
    {
        [field: SerializeField] public SuperScrollDeets Menu { get; private set; }
        [field: SerializeField] public int ItemCount       { get; private set; }
        [field: SerializeField] public Texture2D[] Icons   { get; private set; }

        private readonly List<DemoMenuItem> Items = new List<DemoMenuItem>();
        
        protected virtual void OnEnable()
        {
            Items.Clear();
            for (int i = 0; i < ItemCount; i++)
            {
                // Icons are reused round-robin: with 3 icons, item 4 gets Icons[4 % 3] = Icons[1].
                // An empty Icons array makes the modulo throw when ItemCount is above zero.
                var item      = new DemoMenuItem($"Item {i}", Icons[i % Icons.Length], $"This is item {i}");
                // The for-loop variable i is one variable shared by all iterations, so this copy
                // gives each handler its own index.
                int captureMe = i;
                item.Description.OnValueChanged += () => Debug.Log($"Changed Item {captureMe} Description to: {item.Description}");
                Items.Add(item);
            }
            
            Debug.Log($"Initialized {Items.Count} items." + " Disable this " + GetType().Name + " to log their contents.", this);
            
            Menu.SetContent(Items);
        }

        protected virtual void OnDisable()
        {
            Debug.Log($"Current contents of {Items.Count} items:", this);
            foreach (var item in Items)
            {
                Debug.Log(item);
            }
        }
    }
}
