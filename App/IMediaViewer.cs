/*
 * A popup that shows a titled sprite or a streamed video URL.
 */
using UnityEngine;

public interface IMediaViewer : IPopup {
	void Set(string header, Sprite sprite);
	void Set(string header, string streamVideoUrl);
}
