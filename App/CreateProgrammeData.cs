/*
 * Bundles programme fields with a callback that takes those same four values.
 */
using System;

public struct CreateProgrammeData
{
    public string Name;
    public DateTime StartDate;
    public DateTime EndDate;
    public int TaskCount;
    public Action<string, DateTime, DateTime, int> OnCreateProgramme;
}
