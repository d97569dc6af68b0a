/*
 * Binds the toggle to the timeline's non-working mode while the component is enabled, and unbinds
 * it when disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace VALVIDEX.Programme.UI
{
    public class TimelineNonWorkingModeToggle : MonoBehaviour
    {
        [field: SerializeField]
        public Toggle Toggle { get; private set; }
        
        [Inject]
        public readonly ITimeline Timeline;

        protected virtual void OnEnable()
        {
           Toggle.Bind(this.Timeline.NonWorkingMode); 
        }

        protected virtual void OnDisable()
        {
            Toggle.UnBind(this.Timeline.NonWorkingMode);
        }
    }
}
