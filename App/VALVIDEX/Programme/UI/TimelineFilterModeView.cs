/*
 * Keeps a dropdown and the scene view state's timeline filter mode in step. Picking an entry
 * writes the matching mode, and a mode change while the component is enabled moves the dropdown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace VALVIDEX.Programme.UI
{
    public class TimelineFilterModeView : MonoBehaviour
    {
        /// <summary>
        /// Labels and Modes are parallel arrays that share the dropdown index, so their order must
        /// match.
        /// </summary>
        private static readonly string[] Labels = { "Show All", "Scene Filter", "BIM Selection" };
        private static readonly TimelineFilterMode[] Modes = { TimelineFilterMode.ShowAll, TimelineFilterMode.SceneFilter, TimelineFilterMode.BIMSelection };

        [field: SerializeField]
        public TMP_Dropdown Dropdown { get; private set; }

        [Inject]
        private readonly ISceneViewState SceneViewState;

        protected virtual void Awake()
        {
            Dropdown.SetOptions(Labels);
            Dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
        }

        protected virtual void OnEnable()
        {
            this.SceneViewState.TimelineFilterMode.OnValueChangedTo += OnTimelineFilterModeChanged;
        }

        protected virtual void OnDisable()
        {
            this.SceneViewState.TimelineFilterMode.OnValueChangedTo -= OnTimelineFilterModeChanged;
        }

        private void OnDropdownValueChanged(int index)
        {
            this.SceneViewState.TimelineFilterMode.Value = Modes[index];
        }

        private void OnTimelineFilterModeChanged(TimelineFilterMode mode)
        {
            // IndexOf gives -1 for a mode that is not in Modes.
            Dropdown.value = Array.IndexOf(Modes, mode);
        }
    }
}
