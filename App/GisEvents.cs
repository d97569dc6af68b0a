/*
 * GIS payloads under the type "gis", all with the GIS feature: a created entry with its GUID, a
 * normals toggle, and the layer list. JsonIgnore keeps the routing properties out of the
 * serialized data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public abstract class GisEventData : IEventData
{
	public static class Paths
	{
		public const string New = "new";
		public const string Normals = "normals";
		public const string Layers = "layers";
	}

	public const string Type = "gis";

	[JsonIgnore]
	public abstract string EventPath { get; }

	[JsonIgnore]
	public virtual Feature Feature { get { return Features.GIS; } }

	[JsonIgnore]
	public virtual string EventType { get { return Type; } }
}

public class GisCreateData : GisEventData
{
	public string GUID;

	public override string EventPath { get { return GisEventData.Paths.New; } }
}

public class GisNormalsData : GisEventData
{
	public bool UseNormals;

	public override string EventPath { get { return GisEventData.Paths.Normals; } }
}

public class GisLayersData : GisEventData
{
	public List<GisLayer> Layers;

	public override string EventPath { get { return GisEventData.Paths.Layers; } }
}
