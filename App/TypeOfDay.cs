/// <summary>
/// Four day types; None is first, so it is the zero default.
/// </summary>
public enum TypeOfDay
{
    None,


    Default,


    Working,


    NonWorking
}
