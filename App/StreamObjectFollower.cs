/*
 * Moves the camera onto selected devices and keeps it on one followed device while that device's
 * model moves. Focusing puts the object into the selection if it is absent and then frames the
 * selection. Follow hooks the model's OnTransformed so every transform frames it again. Following
 * ends on Unfollow, when the object leaves the selection, or when its model is removed from
 * Models. Only one object is followed at a time, held in _currentlyFollowingObject.
 */
using System;
using UnityEngine;

public class StreamObjectFollower : IStreamObjectFollower, IDisposable
{
    public readonly IStreamedObjectSelection Selection;
    public readonly IStreamTimeline StreamTimeline;
    public readonly IStreamModels Models;
    public readonly IFocusCamera FocusCamera;

    /// <summary>
    /// Null when nothing is followed.
    /// </summary>
    private StreamObject _currentlyFollowingObject;
    /// <summary>
    /// Passed as is to FocusSelectedObject, this value for a one-off focus and the next for
    /// following.
    /// </summary>
    private const float _focusDistance = 0.1f;
    private const float _followDistance = 0.05f;
    
    public StreamObjectFollower(IStreamedObjectSelection selection, IStreamTimeline streamTimeline, IStreamModels models, IFocusCamera focusCamera)
    {
        Selection = selection;
        StreamTimeline = streamTimeline;
        Models = models;
        FocusCamera = focusCamera;

        Models.Models.OnItemRemoved += OnModelRemoved;
        Selection.OnItemRemoved += OnSelectionItemRemoved;
    }

    public void Dispose()
    {
        Models.Models.OnItemRemoved -= OnModelRemoved;
        Selection.OnItemRemoved -= OnSelectionItemRemoved;
    }
    
    private void OnSelectionItemRemoved(StreamObject streamObject)
    {
        if (_currentlyFollowingObject == streamObject)
        {
            Unfollow(_currentlyFollowingObject);
        }
    }

    private void OnModelRemoved(StreamModel streamModel)
    {
        if (_currentlyFollowingObject == null)
        {
            return;
        }
        
        // Matching by model ends the follow when the model goes away, even if the object stays
        // selected.
        if (_currentlyFollowingObject.StreamModel == streamModel)
        {
            Unfollow(_currentlyFollowingObject);
        }
    }
    
    public bool IsFollowingObject(StreamObject streamObject)
    {
        return _currentlyFollowingObject == streamObject;
    }
    
    public void FocusObject(StreamObject streamObject)
    {
        if (Selection.Contains(streamObject) == false)
        {
            // The camera frames the selection, not the object itself, so the object is placed in
            // the selection first when it is absent.
            Selection.SetContents(streamObject);
        }
        FocusCamera.FocusSelectedObject(_focusDistance);
    }
    
    public void FocusObjectAndTime(StreamObject streamObject, DateTime time)
    {
        // The timeline moves first, and the camera focuses afterwards.
        StreamTimeline.CurrentDateTime.SetValue(time);
        FocusObject(streamObject);
    }

    public void Follow(StreamObject streamObject)
    {
        _currentlyFollowingObject = streamObject;
        
        // An object without a model is still recorded as followed, but nothing moves the camera
        // for it.
        if (_currentlyFollowingObject.StreamModel != null)
        {
            _currentlyFollowingObject.StreamModel.OnTransformed += FollowFocus;
            // Frames the object at once instead of waiting for its first transform.
            FollowFocus();
        }
    }

    private void FollowFocus()
    {
        FocusCamera.FocusSelectedObject(_followDistance);
    }

    public void Unfollow(StreamObject streamObject)
    {
        // Unhooks whatever is currently followed, whatever argument is passed, and expects an
        // object to be followed.
        if (_currentlyFollowingObject.StreamModel != null)
        {
            _currentlyFollowingObject.StreamModel.OnTransformed -= FollowFocus;
        }
        _currentlyFollowingObject = null;
    }
}
