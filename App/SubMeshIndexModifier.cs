/*
 * Keeps copies of the index lists of flagged sub-meshes and moves index ranges out of one source
 * sub-mesh at a time into a single target sub-mesh. Reset loads the lists and picks the target,
 * and SetFromSubMesh selects a source. MoveIndices queues ranges, merging one that continues the
 * queued range, and ApplyQueuedMove appends the queued range to the target and cuts it from the
 * source. ApplyModification flushes the last range, writes the lists back to the mesh and resets.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubMeshIndexModifier
{
	private MeshTopology _meshTopology;

	public readonly List<List<int>> Indices = new List<List<int>>();

	private int _currentMoveIndexStart;
	private int _currentMoveIndexEnd;
	private List<int> _currentMoveFromIndices;
	private List<int> _currentMoveToIndices;

	/// <summary>
	/// Target length including ranges announced by MoveIndices but still queued; it is the start
	/// each moved range gets in the target.
	/// </summary>
	private int _toIndexCount = -1;
	private int _currentMoveToSubMesh = -1;

	public void Reset(Mesh mesh, int movingToSubMesh, List<bool> subMeshesModified)
	{
		int meshSubMeshCount = 0;
		if (mesh != null)
		{
			_meshTopology = mesh.GetTopology(0);
			meshSubMeshCount = mesh.subMeshCount;
		}

		int modifiedSubMeshCount = subMeshesModified?.Count ?? 0;
		Indices.SetCount(modifiedSubMeshCount);
		for (int i = 0; i < modifiedSubMeshCount; ++i)
		{
			var indices = Indices[i];
			if (i < meshSubMeshCount && subMeshesModified != null && subMeshesModified[i])
			{
				// A list kept from an earlier Reset is left as is and not read again from the
				// mesh.
				if (indices is null)
				{
					indices = ObjectPool.AcquireList<int>(0);
					Indices[i] = indices;
					mesh.GetIndices(indices, i);
				}
			}
			else if (indices is not null)
			{
				ObjectPool.Release(indices);
				Indices[i] = null;
			}
		}

		if (modifiedSubMeshCount < Indices.Count)
			Indices.RemoveRange(modifiedSubMeshCount, Indices.Count - modifiedSubMeshCount);

		_currentMoveToSubMesh = movingToSubMesh;
		_currentMoveIndexStart = 0;
		_currentMoveIndexEnd = 0;
		_currentMoveFromIndices = null;

		if (movingToSubMesh >= 0)
		{
			// Created empty when the target sub-mesh was just appended and is beyond the mesh count.
			_currentMoveToIndices = Indices[_currentMoveToSubMesh];
			if (_currentMoveToIndices is null)
			{
				_currentMoveToIndices = ObjectPool.AcquireList<int>(0);
				Indices[_currentMoveToSubMesh] = _currentMoveToIndices;
			}
			_toIndexCount = _currentMoveToIndices.Count;
		}
		else
		{
			_currentMoveToIndices = null;
			_toIndexCount = 0;
		}
	}

	public void SetFromSubMesh(int fromSubMesh)
	{
		// The queued range holds positions in the previous source list, so it must be applied
		// before the source changes.
		ApplyQueuedMove();
		_currentMoveFromIndices = Indices[fromSubMesh];
	}

	public void MoveIndices(int indexStart, int indexCount, int movedIndicesInThisSubMesh, out int toIndexStart)
	{
		toIndexStart = _toIndexCount;
		_toIndexCount += indexCount;

		if (_currentMoveIndexEnd == indexStart)
		{
			_currentMoveIndexEnd += indexCount;
		}
		else
		{
			ApplyQueuedMove();

			// Ranges already applied were cut from the source list, so after 10 moved indices a
			// range at 30 now starts at 20.
			indexStart -= movedIndicesInThisSubMesh;
			_currentMoveIndexStart = indexStart;
			_currentMoveIndexEnd = indexStart + indexCount;
		}
	}

	public void ApplyQueuedMove()
	{
		if (_currentMoveIndexStart == _currentMoveIndexEnd)
			return;

		var fromIndices = _currentMoveFromIndices;
		var toIndices = _currentMoveToIndices;

		if (toIndices.Capacity < _toIndexCount)
			toIndices.Capacity = Mathf.NextPowerOfTwo(_toIndexCount);

		for (int i = _currentMoveIndexStart; i < _currentMoveIndexEnd; ++i)
			toIndices.Add(fromIndices[i]);

		int moveCount = _currentMoveIndexEnd - _currentMoveIndexStart;
		fromIndices.RemoveRange(_currentMoveIndexStart, moveCount);

		_currentMoveIndexEnd = _currentMoveIndexStart;
	}

	public void SwapSubMeshes(int a, int b)
	{
		(Indices[a], Indices[b]) = (Indices[b], Indices[a]);
	}

	public void ApplyModification(Mesh mesh)
	{
		ApplyQueuedMove();

		// Sub-meshes with a null list keep their mesh indices, and every list is written with the
		// topology of sub-mesh 0.
		int subMeshCount = Mathf.Min(mesh.subMeshCount, Indices.Count);
		for (int i = 0; i < subMeshCount; i++)
		{
			var indices = Indices[i];
			if (indices is not null)
				mesh.SetIndices(indices, _meshTopology, i, true);
		}

		// Empties Indices and the move state so the pooled instance starts fresh on its next
		// Reset.
		Reset(null, -1, null);
	}
}
