/// <summary>
/// The kind of project object a model is.
/// </summary>
public enum ModelType
{
    BIM,
    Automation
}
