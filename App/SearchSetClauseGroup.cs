/// <summary>
/// Two clause groupings, AllOfThese and AnyOfThese; AllOfThese is the zero default.
/// </summary>
public enum SearchSetClauseGroup
{
    AllOfThese,


    AnyOfThese
}
