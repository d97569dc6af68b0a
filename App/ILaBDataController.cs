using System;
using System.Collections.Generic;

/// <summary>
/// Which SensGrid (LaB) projects and instruments are active, kept in step with "lab" events.
/// </summary>
public interface ILaBDataController
{
    IReadOnlyDictionary<string, LaBProjectData> IdToProjectData { get; }
    IReadOnlyDictionary<string, LaBInstrumentData> IdToInstrumentData { get; }

    event Action<LaBProjectData> OnProjectActive;
    event Action<LaBInstrumentData> OnInstrumentActive;

    void SetProjectActive(long tenantId, long projectId, bool isActive);
    void SetInstrumentActive(long tenantId, long projectId, long instrumentId, bool isActive);
}
