/*
 * Describes BIM model links for a task: the model name, how linked elements behave, and which
 * instances are linked. The model name is stored in a ModelName object that is kept out of JSON,
 * with the ModelName string property serialized in its place. TaskInstanceBimLinks keeps instance
 * IDs as saved and converts them once through the project's model linker into runtime IDs, caching
 * the result for later calls.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public abstract class TaskBimLinks
{
    public string ModelName
    {
        get => ManagedModelName.Full;
        // Reads and writes go through ManagedModelName.Full, so JSON round-trips only the full
        // name.
        set => ManagedModelName.Full = value;
    }
    public TaskIfcBehaviourType BehaviourType { get; set; }

    public abstract string LinkTypeName { get; }

    [JsonIgnore]
    public readonly ModelName ManagedModelName = new ModelName();

    public TaskBimLinks()
    {
        // Links created without arguments, including through JSON, default to construction
        // behaviour.
        BehaviourType = TaskIfcBehaviourType.Construction;
    }

    protected TaskBimLinks(string modelName, TaskIfcBehaviourType behaviourType)
    {
        ModelName = modelName;
        BehaviourType = behaviourType;
    }

    public abstract IReadOnlyList<int> GetLinkedInstances(IProjectObjectCommon projectObject);
}

public abstract class TaskInstanceBimLinks : TaskBimLinks
{
    public IReadOnlyList<int> LinkedInstances { get; set; }

    // Only needed for runtime, so not part of JSON
    private IReadOnlyList<int> _runtimeInstances;

    public TaskInstanceBimLinks() { }

    public TaskInstanceBimLinks(string modelName, TaskIfcBehaviourType behaviourType, IReadOnlyList<int> linkedInstances) : base(modelName, behaviourType)
    {
        LinkedInstances = linkedInstances;
    }

    /// <summary>
    /// After the first non-null result, later calls return the cached list, so a new projectObject
    /// or a changed LinkedInstances is not reflected.
    /// </summary>
    public override IReadOnlyList<int> GetLinkedInstances(IProjectObjectCommon projectObject) => _runtimeInstances ?? (_runtimeInstances = projectObject.ModelLinker.GetRuntimeInstanceIds(LinkedInstances));
}
