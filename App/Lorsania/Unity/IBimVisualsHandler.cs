using System.Collections.Generic;

namespace Lorsania.Unity
{
    /// <summary>
    /// Handles disappearing model
    /// </summary>
    public interface IBimVisualsHandler
    {
        /// <summary>
        /// Shared fallback instance that forwards every call straight to the project object's model
        /// linker; a static field on an interface needs C# 8 or later.
        /// </summary>
        public static readonly IBimVisualsHandler Default = new BimVisualsHandler();

        bool CanControl { get; }

        /// <summary>
        /// Hide instance of the model by the given priority.
        /// The model will disappear indefinitely until UnHide is called with the same priority.
        /// Controller with highest priority will override others.
        /// </summary>
        /// <param name="projectObject"></param>
        /// <param name="priority"></param>
        void Hide(IProjectObject projectObject, int priority);

        /// <summary>
        /// Remove all Hide instances with the given priority or lower.
        /// </summary>
        /// <param name="projectObject"></param>
        /// <param name="priority"></param>
        void UnHide(IProjectObject projectObject, int priority);

        /// <summary>
        /// Shows or hides the listed instance indices of the model under the given priority,
        /// following the same priority rules as Hide.
        /// </summary>
        void SetInstancesShown(IProjectObject projectObject, int priority, IEnumerable<int> instances, bool shown);

        /// <summary>
        /// Makes the model transparent by the given value.
        /// </summary>
        /// <param name="projectObject"></param>
        /// <param name="value"></param>
        void SetModelTransparency(IProjectObject projectObject, float value);
    }

    public class BimVisualsHandler : IBimVisualsHandler
    {
        /// <summary>
        /// This handler never refuses control, so callers checking CanControl always proceed with
        /// it.
        /// </summary>
        public bool CanControl => true;

        public void Hide(IProjectObject projectObject, int priority)
        {
            projectObject.ModelLinker.Hide(priority);
        }

        public void UnHide(IProjectObject projectObject, int priority)
        {
            projectObject.ModelLinker.UnHide(priority);
        }

        public void SetInstancesShown(IProjectObject projectObject, int priority, IEnumerable<int> instances, bool shown)
        {
            projectObject.ModelLinker.SetInstancesShown(priority, new List<int>(instances), shown);
        }

        public void SetModelTransparency(IProjectObject projectObject, float value)
        {
            // When no IModelVisibilityController is registered, the call is silently skipped and
            // transparency stays unchanged.
            Injector.TryResolve<IModelVisibilityController>()?.SetProjectObjectModelTransparency(projectObject, value);
        }
    }
}
