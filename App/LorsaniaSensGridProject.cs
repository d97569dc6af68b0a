/*
 * Wraps one SensGrid project together with its API client, the shared stream timeline and the
 * project's time zone. Pull fetches the project's images, columns, icons, instrument types,
 * instruments, alert responses, alert types and alarm types into public lists. It also wraps each
 * fetched instrument in a LorsaniaSensGridInstrument. Pull is the only method that fills these
 * lists, so GetIcon and GetModel can find project icons only after it has run; before that, they
 * match only the global icons passed to the constructor.
 */
using SensGrid;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class LorsaniaSensGridProject : ISelectable
{
    public readonly ISensGridAPI API;
    public readonly IStreamTimeline StreamTimeline;
    public readonly SensGrid.Project Project;
    public readonly TimeZoneInfo TimeZoneInfo;
    public string SelectableName => Project.Name;
    public string SelectableType => "LorsaNia Twin Project";

    public SensGrid.AlertsResponse AlertsResponses { get; private set; }
    public readonly EventfulValue<bool> Active = new EventfulValue<bool>();
    public readonly List<InstrumentTypeIcon> GlobalIcons = new List<InstrumentTypeIcon>();
    public readonly List<ProjectImage> Images = new List<ProjectImage>();
    public readonly List<InstrumentColumn> InstrumentColumns = new List<InstrumentColumn>();
    public readonly List<InstrumentType> InstrumentTypes = new List<InstrumentType>();
    public readonly List<InstrumentTypeIcon> InstrumentTypeIcons = new List<InstrumentTypeIcon>();
    public readonly List<Instrument> Instruments = new List<Instrument>();
    public readonly EventfulList<LorsaniaSensGridInstrument> LorsaniaInstruments = new EventfulList<LorsaniaSensGridInstrument>();
    public readonly List<AlertType> AlertTypes = new List<AlertType>();
    public readonly List<AlarmType> AlarmTypes = new List<AlarmType>();

    public LorsaniaSensGridProject(ISensGridAPI api, IStreamTimeline streamTimeline, Project project, InstrumentTypeIcon[] globalIcons)
    {
        API = api;
        StreamTimeline = streamTimeline;
        Project = project;
        TimeZoneInfo = LorsaniaSensGridUtilities.GetTimeZoneInfo(Project.TimeZoneName);
        if (globalIcons.IsNullOrEmpty() == false)
        {
            GlobalIcons.AddRange(globalIcons);
        }
    }

    /// <summary>
    /// Takes the id from the instrument's own InstruIconId first and from its type's
    /// InstruTypeIconId second, so an instrument with id 7 ignores its type's id; with neither set
    /// it returns null. Global icons are searched before the project's icons, so a global icon wins
    /// when both share an id.
    /// </summary>
    public InstrumentTypeIcon GetIcon(Instrument instrument, InstrumentType instrumentType)
    {
        long iconId;
        if (instrument.InstruIconId.HasValue)
        {
            iconId = instrument.InstruIconId.Value;
        }
        else if (instrumentType.InstruTypeIconId.HasValue)
        {
            iconId = instrumentType.InstruTypeIconId.Value;
        }
        else
        {
            return null;
        }
        return GlobalIcons.Find(x => x.InstruTypeIconId == iconId) ?? InstrumentTypeIcons.Find(x => x.InstruTypeIconId == iconId);
    }

    /// <summary>
    /// Uses the same precedence as GetIcon, instrument id before type id, and searches the same two
    /// icon lists by InstruTypeIconId with the chosen model id.
    /// </summary>
    public InstrumentTypeIcon GetModel(Instrument instrument, InstrumentType instrumentType)
    {
        long modelId;
        if (instrument.InstruModelId.HasValue)
        {
            modelId = instrument.InstruModelId.Value;
        }
        else if (instrumentType.InstruTypeModelId.HasValue)
        {
            modelId = instrumentType.InstruTypeModelId.Value;
        }
        else
        {
            return null;
        }
        return GlobalIcons.Find(x => x.InstruTypeIconId == modelId) ?? InstrumentTypeIcons.Find(x => x.InstruTypeIconId == modelId);
    }

    public async Task Pull()
    {
        // All eight requests run concurrently. Each SafeAdd clears its list before its first
        // await, so the lists read as empty while Pull is running. If one request faults, WhenAll
        // rethrows once all of them finish, and that list stays empty. The instruments response
        // comes wrapped, so its Data is taken out through ContinueWith and Unwrap to give SafeAdd
        // a plain array.
        await Task.WhenAll(
            SafeAdd(API.GetForProject<ProjectImage[]>("ProjectImages", SensGridAPI.ProjectImages, Project), Images),
            SafeAdd(API.GetForProject<InstrumentColumn[]>("ProjectInstruColumns", SensGridAPI.ProjectInstruColumns, Project), InstrumentColumns),
            SafeAdd(API.GetForProject<InstrumentTypeIcon[]>("ProjectInstruIcons", SensGridAPI.ProjectInstruIcons, Project), InstrumentTypeIcons),
            SafeAdd(API.GetForProject<InstrumentType[]>("ProjectInstruTypes", SensGridAPI.ProjectInstruTypes, Project), InstrumentTypes),
            SafeAdd(API.GetForProject<DataArrayObject<Instrument>>("ProjectInstruments", SensGridAPI.ProjectInstruments, Project).ContinueWith(async x => (await x).Data).Unwrap(), Instruments),
            SafeSet(API.GetForProject<AlertsResponse>("ProjectAlertResponses", SensGridAPI.ProjectAlertResponses, Project), response => AlertsResponses = response),
            SafeAdd(API.GetForProject<AlertType[]>("ProjectAlertTypes", SensGridAPI.ProjectAlertTypes, Project), AlertTypes),
            SafeAdd(API.GetForProject<AlarmType[]>("ProjectAlarmTypes", SensGridAPI.ProjectAlarmTypes, Project), AlarmTypes)
        );

        if (Instruments.IsNullOrEmpty())
        {
            return;
        }

        // Only instruments whose PrjInstruId has no wrapper yet get a new one, so repeated pulls
        // keep existing wrappers. A wrapper is not removed when its instrument drops out of the
        // response.
        foreach (var instrument in Instruments)
        {
            if(LorsaniaInstruments.FindIndex(x => x.Instrument.PrjInstruId == instrument.PrjInstruId) < 0)
            {
                var lorsaniaInstrument = new LorsaniaSensGridInstrument(API, StreamTimeline, this, instrument);
                LorsaniaInstruments.Add(lorsaniaInstrument);
            }
        }
    }

    private async Task SafeAdd<T>(Task<T[]> sourceTask, List<T> target)
    {
        target.Clear();
        var result = await sourceTask;
        // A null or empty result leaves the target list empty instead of throwing.
        if (result.IsNullOrEmpty()) return;
        target.AddRange(result);
    }

    private async Task SafeSet<T>(Task<T> sourceTask, Action<T> setAction)
        where T : class
    {
        var result = await sourceTask;
        // A null response keeps the previous AlertsResponses, so the value is only ever replaced
        // by a non-null result.
        if (result == null) return;
        setAction.Invoke(result);
    }
}
