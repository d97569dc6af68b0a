/*
 * Asynchronous data requests keyed by an id and a template string at three scopes: global, per
 * project and per instrument. The two instrument posts take the same leading arguments. One bounds
 * the data by an optional record count or hour count, the other by UTC start and end dates. Icons
 * and models load for an instrument type icon.
 */
using System.Threading.Tasks;
using SensGrid;
using UnityEngine;

public interface ISensGridAPI
{
	Task<T> GetGlobal<T>(string id, string template);
	Task<T> GetForProject<T>(string id, string template, Project project);
	Task<T> PostForInstrument<T>(string id, string template, Instrument instrument, object data, int? lastNumRecord, int? lastNumHours);
	Task<T> PostForInstrument<T>(string id, string template, Instrument instrument, object data, System.DateTime startDateUTC, System.DateTime endDateUTC);
	Task<Sprite> LoadIcon(InstrumentTypeIcon instrumentTypeIcon);
	Task<GameObject> LoadModel(InstrumentTypeIcon instrumentTypeModel);
}
