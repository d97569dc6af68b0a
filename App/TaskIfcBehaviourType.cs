/// <summary>
/// What a task's BIM link does to the linked instances over the task's dates. Values start at 1
/// (the behaviour dropdown maps index i to value i + 1).
/// </summary>
public enum TaskIfcBehaviourType
{
    Construction = 1,
    Demolition,
    Temporary,
    Linked,
    LinkOnly,
    Include,
    Search,
    ContractModelDisplay,
    ProposedModelDisplay
}
