using UnityEngine;

namespace VALVIDEX.Utility {
    /// <summary>
    /// A base class for predefined common behaviours in VALVIDEX lorsania project like:<br/>
    /// 1. Handle instance assignment, so that user could access instance without extra code<br/>
    /// </summary>
    /// <typeparam name="T">The class to implement this abstract class</typeparam>
    [DefaultExecutionOrder(-20000)] // Execute before Zenject
    public abstract class InstanceBehaviour<T> : MonoBehaviour where T : InstanceBehaviour<T> {
        /// <summary>
        /// Set by the most recent Awake. Cleared by OnDestroy of any instance.
        /// </summary>
        public static T Instance { get; protected set; }
        
        /// <summary>
        /// Overrides must call base.Awake, or Instance is never assigned.
        /// </summary>
        protected virtual void Awake() {
            Instance = (T) this;
        }

        protected virtual void OnDestroy() {
            Instance = null;
        }
    }
}
