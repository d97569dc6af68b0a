using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves rectangles apart until none overlaps another, keeping each inside the bounds: each
/// overlapping pair is pushed apart, half each, along the axis where they overlap least.
/// </summary>
public static class RectSeparator
{
	const int MaxPasses = 100;

	public static void SeparateFully(List<Rect> rects, Rect bounds)
	{
		for (int pass = 0; pass < MaxPasses; pass++)
		{
			bool moved = false;
			for (int i = 0; i < rects.Count; i++)
			for (int j = i + 1; j < rects.Count; j++)
			{
				Rect a = rects[i], b = rects[j];
				if (!a.Overlaps(b)) continue;
				float dx = a.center.x <= b.center.x ? a.xMax - b.xMin : a.xMin - b.xMax;
				float dy = a.center.y <= b.center.y ? a.yMax - b.yMin : a.yMin - b.yMax;
				Vector2 push = Mathf.Abs(dx) < Mathf.Abs(dy) ? new Vector2(dx / 2f, 0f) : new Vector2(0f, dy / 2f);
				rects[i] = Clamp(new Rect(a.position - push, a.size), bounds);
				rects[j] = Clamp(new Rect(b.position + push, b.size), bounds);
				moved = true;
			}
			if (!moved) return;
		}
	}

	static Rect Clamp(Rect rect, Rect bounds)
	{
		rect.x = Mathf.Clamp(rect.x, bounds.xMin, Mathf.Max(bounds.xMin, bounds.xMax - rect.width));
		rect.y = Mathf.Clamp(rect.y, bounds.yMin, Mathf.Max(bounds.yMin, bounds.yMax - rect.height));
		return rect;
	}
}
