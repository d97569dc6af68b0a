/*
 * Named sequences in an observable dictionary keyed by guid string. Create and Clone take a name;
 * the other edits take a guid. Those edits rename or remove a sequence, or set or remove a
 * transform or project time at a date time. Pending names sit in a set, and keyframe changes are
 * reported per sequence.
 */
using System;
using System.Collections.Generic;

public interface ISequencesDataController
{
	event Action<Sequence> OnKeyframesChanged;

	IEventfulDictionary<string, Sequence> Sequences { get; }
	HashSet<string> PendingNames { get; }

	void Create(string name);
	void Rename(string guid, string name);
	void Remove(string guid);
	void Clone(string sourceGuid, string name);
	void Transform(string guid, DateTime dateTime, VbTransform transform);
	void RemoveTransform(string guid, DateTime dateTime);
	void ProjectTime(string guid, DateTime dateTime, DateTime projectTime);
	void RemoveProjectTime(string guid, DateTime dateTime);
}
