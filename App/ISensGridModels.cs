/// <summary>
/// Observable list of projects and of stream objects, with hash sets for active projects, active
/// objects and filtered objects. SetActive is overloaded for a project or a stream object and takes
/// the active flag.
/// </summary>
public interface ISensGridModels
{
	EventfulList<LorsaniaSensGridProject> Projects { get; }
	EventfulHashSet<LorsaniaSensGridProject> ActiveProjects { get; }
	EventfulList<StreamObject> Objects { get; }
	EventfulHashSet<StreamObject> ActiveObjects { get; }
	EventfulHashSet<StreamObject> FilteredObjects { get; }

	void SetActive(LorsaniaSensGridProject project, bool isActive);
	void SetActive(StreamObject streamedObject, bool isActive);
}
