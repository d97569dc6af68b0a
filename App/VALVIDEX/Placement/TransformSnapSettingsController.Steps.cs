namespace VALVIDEX.Placement
{
    public partial class TransformSnapSettingsController
    {
        /// <summary>
        /// The translation snap preference becomes the gizmo's move step.
        /// </summary>
        private void SetObjectTranslateStepValue(float step) => TransformGizmo.movementSnap = step;

        /// <summary>
        /// The rotation snap preference (degrees) becomes the gizmo's rotation step.
        /// </summary>
        private void SetObjectRotateStepValue(float step) => TransformGizmo.rotationSnap = step;
    }
}
