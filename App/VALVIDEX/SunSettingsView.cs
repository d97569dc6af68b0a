/*
 * Binds the injected ISunSettings to ItemView, then makes the manual rotation field
 * non-interactive whenever auto rotation is on. The handler is kept in a field so OnDestroy can
 * unsubscribe it.
 */
using UnityEngine;
using Deets;
using System;
using Zenject;

namespace VALVIDEX
{
    public class SunSettingsView : MonoBehaviour, IItemViewManager
    {
        [field: SerializeField] public ItemView ItemView { get; private set; }
        [field: SerializeField] public FieldViewList FieldViewList { get; private set; }

        [Inject]
        public readonly ISunSettings SunSettings;

        private Action<bool> _onAutoChanged;

        protected virtual void Awake()
        {
            ItemView.Set(this, SunSettings);

            if (ItemView.TryGetActiveField("Sun Manual Rotation", out FieldView rotationFieldView))
            {
                _onAutoChanged = (auto) => {
                    rotationFieldView.FieldIsInteractable = !auto;
                };

                SunSettings.Auto.OnValueChangedTo += _onAutoChanged;

                // Runs once immediately, so the field matches the current Auto value before the
                // first change arrives.
                _onAutoChanged(SunSettings.Auto.Value);
            }
        }

        protected virtual void OnDestroy()
        {
            // If the rotation field was not found, the handler is still null, and removing a null
            // delegate changes nothing.
            SunSettings.Auto.OnValueChangedTo -= _onAutoChanged;
        }
    }
}
