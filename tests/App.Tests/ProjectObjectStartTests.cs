using System.Collections.Generic;
using Lorsania;
using Xunit;

/// <summary>
/// The project scene's objects at start: ProjectObjectDataController replays the project's object events as it is
/// built, before the object controller listens, and ProjectObjectManager.Initialize raises them again for it.
/// </summary>
public class ProjectObjectStartTests
{
    [Fact]
    public void ObjectsReplayedBeforeTheControllerListensAreRaisedAgainWhenTheManagerStarts()
    {
        Features.Application.Level = FeatureLevel.Full;
        var events = new FakeEventService();
        new ProjectObjectDataController(null, null, new EventSourcingApi(events, new FakeViewService(), new EventCallbacks(), e => throw e, new ProjectStringGuid("p1")))
            .Create(new ProjectObjectCreateData { ModelFileName = "Tower.ifc" }, null, null);

        var replayed = new ProjectObjectDataController(null, null, new EventSourcingApi(new FakeEventService(), new FakeViewService(events.Store), new EventCallbacks(), e => throw e, new ProjectStringGuid("p1")));
        var created = new List<string>();
        replayed.OnProjectObjectCreated += data => created.Add(data.ModelFileName.Full);
        new ProjectObjectManager(replayed).Initialize();

        Assert.Equal(new[] { "Tower.ifc" }, created);
    }
}
