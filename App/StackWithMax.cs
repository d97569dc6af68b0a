using System.Collections.Generic;
using VALVIDEX.Utility;
using UnityEngine;

/// <summary>
/// Holds at most Capacity items; once full, a smaller item replaces the current largest, so it
/// keeps the lowest sortValues.
/// </summary>
public class StackWithMax
{	
	public List<SmallFeature> mainStack;
	public int Count
	{
		get
		{
			return mainStack.Count;
		}
	}

	public int Capacity
	{
		get
		{
			return mainStack.Capacity;
		}
		set
		{
			if(value < Count)
			{
				int removeCount = Count - value;
				//remove values squashed by capacity
				mainStack.RemoveRange(value, removeCount);
				// The removed tail held the tracked max, so it is recomputed.
				if(maxIndex >= value)
				{
					ReTrack();
				}
			}
			mainStack.Capacity = value;

		}
	}

	int maxIndex = -1;

	
	public StackWithMax(int capacity)
	{
		mainStack = new List<SmallFeature>(capacity);
	}


	/// <summary>
	/// Get the maximum value currently stored.
	/// </summary>
	/// <returns>The max.</returns>
	public float GetMax()
	{
		return maxValue;
	}

	float maxValue = 0;
	/// <summary>
	/// Add the specified item.
	/// </summary>
	/// <param name="item">Item.</param>
	public void Add(SmallFeature item)
	{
		//if we can add, add
		if(Count < Capacity)
		{
			Track(item, Count);
			mainStack.Add(item);
			return;
		}

		//if we cant, check if we should replace a greater value
		AddIfLess(item);
	}

	public void Remove(SmallFeature item)
	{
		int index = mainStack.IndexOf(item);
		if(index > -1)
		{
			mainStack.RemoveAt(index);
			if(index == maxIndex)
			{
				ReTrack();
			}
			else if(index < maxIndex)
			{
				// Items after the removed one shift down, so the max's index follows.
				maxIndex--;
			}
		}
	}
	/// <summary>
	/// Removes all items.
	/// </summary>
	public void Clear()
	{
		mainStack.Clear();

		//there is nothing here so we reset the tracked max
		maxIndex = -1;
		maxValue = 0;
	}

	void AddIfLess (SmallFeature item)
	{
		//if we are smaller we can just override the max item
		if (item.sortValue < maxValue)
		{
			mainStack[maxIndex] = item;
			ReTrack();
		}
	}

	void ReTrack ()
	{
		//we removed something
		maxIndex = -1;
		maxValue = 0;
		for(int i = 0, count = mainStack.Count; i < count; i++)
		{
			Track(mainStack[i], i);
		}
	}

	void Track (SmallFeature item, int index)
	{
		// maxIndex below zero lets the first item set the max even when its value is zero or
		// negative.
		if (maxIndex < 0 || item.sortValue > maxValue)
		{
			maxIndex = index;
			maxValue = item.sortValue;
		}
	}
}
