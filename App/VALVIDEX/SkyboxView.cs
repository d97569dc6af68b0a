/*
 * Builds the skybox picker list. Each AddItem clones the template item under ContentRoot,
 * initialises it with a label, image and callback, puts it in the shared ToggleGroup and keeps it
 * in a set. Passing isDefault turns the new item on straight away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX
{
    public class SkyboxView : MonoBehaviour, ISkyboxView
    {
        [field: SerializeField] public Transform ContentRoot { get; private set; }
        [field: SerializeField] public ToggleGroup ToggleGroup { get; private set; }
        [field: SerializeField] public SkyboxViewItem TemplateItem { get; private set; }

        private readonly HashSet<ISkyboxViewItem> TemplateItems = new HashSet<ISkyboxViewItem>();

        public void AddItem(string name, Sprite spriteImage, Action onToggledOn, bool isDefault = false)
        {
            var item = UnityEngine.Object.Instantiate(TemplateItem, ContentRoot, false);
            item.Initialize(name, spriteImage, onToggledOn);
            // Joining the shared group means that turning one item on turns the others off.
            item.Toggle.group = ToggleGroup;
            TemplateItems.Add(item);
            if (isDefault)
            {
                item.ToggleOn();
            }
        }
    }
}
