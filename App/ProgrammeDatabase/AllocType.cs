namespace ProgrammeDatabase
{
    /// <summary>
    /// Values of a budget row's allocType.
    /// </summary>
    public static class AllocType
    {
        public const int Cost = 0;
    }
}
