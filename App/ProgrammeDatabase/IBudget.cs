namespace ProgrammeDatabase
{
    /// <summary>
    /// A cost row of the imported programme database (cost centre, consumable or permanent
    /// resource).
    /// </summary>
    public interface IBudget
    {
    }
}
