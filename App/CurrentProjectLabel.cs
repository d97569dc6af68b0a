/*
 * Mirrors the current project's name into an input field. The name is set once on enable and again
 * on each project-updated event until the component is disabled. The event's two arguments are
 * ignored, and the name is read back from the controller.
 */
using TMPro;
using UnityEngine;

public class CurrentProjectLabel : MonoBehaviour
{
    [Zenject.Inject]
    public readonly IProjectController ProjectController;

    [field: SerializeField]
    public TMP_InputField InputLabel
    {
        get;
        private set;
    }

    protected virtual void OnEnable()
    {
        if (ProjectController == null)
        {
            return;
        }

        // With no project loaded, the null-conditional gives the field a null name.
        InputLabel.text = ProjectController.ProjectData?.name;
        ProjectController.OnCurrentProjectUpdated += OnCurrentProjectUpdated;
    }

    protected virtual void OnDisable()
    {
        if (ProjectController == null)
        {
            return;
        }

        ProjectController.OnCurrentProjectUpdated -= OnCurrentProjectUpdated;
    }

    private void OnCurrentProjectUpdated(ProjectData _, bool __)
    {
        InputLabel.text = ProjectController.ProjectData?.name;
    }
}
