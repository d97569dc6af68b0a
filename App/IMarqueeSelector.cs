/*
 * Receives the screen rectangle when a marquee is released.
 */
using UnityEngine;

public interface IMarqueeSelector {
	public void OnRelease(Rect screenArea);
}
