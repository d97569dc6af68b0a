/*
 * Holds a work pack's id, name, removal flag and user emails for JSON, while its tasks stay in
 * memory only; the id also serves as the pack's file name.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
using Newtonsoft.Json;

public class ProjectWorkPackData
{
	public string GUID;
	public string Name;
	public bool Removed;
	public HashSet<string> UserEmails;

	[JsonIgnore]
	public HashSet<ProgrammeTask> Tasks;

	public ProjectWorkPackData()
	{
		Tasks = new HashSet<ProgrammeTask>();
		UserEmails = new HashSet<string>();
	}

	public ProjectWorkPackData(string name) : this()
	{
		Name = name;
	}
}

public static class ProjectWorkPacDataExtensions
{
	/// <summary>
	/// A null GUID gives an empty file name.
	/// </summary>
	public static string GetFileName(this ProjectWorkPackData projectWorkPackData) => projectWorkPackData.GUID ?? "";
}
