/*
 * Shows or hides the Content object according to whether a programme exists. The starting state
 * comes from whether CurrentProgramme is non-null, a creation event shows the object and a removal
 * event hides it. Awake subscribes to the controller events, and OnDestroy unsubscribes.
 */
using VALVIDEX.Controller;
using UnityEngine;
using Zenject;

/// <summary>
/// Defines the <see cref="ProgrammeContent" />.
/// </summary>
public class ProgrammeContent : MonoBehaviour
{
    [Inject] public readonly IProgrammeController ProgrammeController;
    [Inject] public readonly IProgrammeDataController ProgrammeDataController;

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public GameObject Content { get; private set; }

    protected virtual void Awake()
    {
        ProgrammeController.OnProgrammeCreated += OnProgrammeCreated;
        ProgrammeController.OnProgrammeRemoved += OnProgrammeRemoved;

        Content.SetActive(ProgrammeDataController.CurrentProgramme != null);
    }

    protected virtual void OnDestroy()
    {
        ProgrammeController.OnProgrammeCreated -= OnProgrammeCreated;
        ProgrammeController.OnProgrammeRemoved -= OnProgrammeRemoved;
    }

    private void OnProgrammeCreated(Programme programme)
    {
        Content.SetActive(true);
    }

    /// <summary>
    /// Hides the content whatever the success flag says.
    /// </summary>
    private void OnProgrammeRemoved(Programme programme, bool success)
    {
        Content.SetActive(false);
    }
}
