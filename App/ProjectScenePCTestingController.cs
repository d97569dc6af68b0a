/*
 * On a testing API with no project open, opens a fixed test project automatically. The constructor
 * starts a coroutine that waits for authentication, then loads the project named after this class
 * or creates it at fixed coordinates. The static DisableSceneLoading switch suppresses this, but
 * only if it is set before construction.
 */
using System.Collections;

public class ProjectScenePCTestingController
{
    public readonly IMainToken MainToken;
    public readonly IEventSourcingApiController EventSourcingApi;
    public readonly IProjectControllerPC ProjectController;
    public readonly IProjectDataController ProjectDataController;
    public readonly ICoroutineRunner CoroutineRunner;

    public static bool DisableSceneLoading { get; set; } = false;

    private readonly string Name = nameof(ProjectScenePCTestingController);
    private readonly double Latitude = 40.691242;
    private readonly double Longitude = -74.054921;
    private readonly VbVector3d GridOffset = VbVector3d.Zero;

    public ProjectScenePCTestingController(IMainToken mainToken, IEventSourcingApiController eventSourcingApi, IProjectControllerPC projectController, IProjectDataController projectDataController, ICoroutineRunner coroutineRunner)
    {
        this.MainToken = mainToken;
        this.EventSourcingApi = eventSourcingApi;
        this.ProjectController = projectController;
        this.ProjectDataController = projectDataController;
        this.CoroutineRunner = coroutineRunner;

        if (!DisableSceneLoading && EventSourcingApi.IsTesting && ProjectController.ProjectData == null)
        {
            CoroutineRunner.StartCoroutine(CreateOrLoadTestingProject());
        }
    }

    private IEnumerator CreateOrLoadTestingProject()
    {
        // Yields on each step until the token is authenticated. There is no timeout, so the
        // coroutine keeps waiting if login never happens.
        while (!MainToken.IsAuthenticated())
        {
            yield return null;
        }

        ProjectDataController.Init();

        // Matches the exact, case-sensitive name, unlike the case-insensitive duplicate check in
        // OfflineTestingController.CreateNew.
        ProjectData projectData = ProjectDataController.ProjectDatas.Find(x => x.name == Name);
        if (projectData == null)
        {
            ProjectController.CreateProject(new ProjectCreateData
            {
                name = Name,
                latitude = Latitude,
                longitude = Longitude,
                gridOffset = GridOffset
            });
        }
        else
        {
            ProjectController.LoadProject(projectData);
        }
    }
}
