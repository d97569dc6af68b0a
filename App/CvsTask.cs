/*
 * Computes the animation of one programme task on one model. The constructor reads dates and
 * display data. Setup resolves behaviour and effect vector from the task's links to this model,
 * chooses the time-to-progress function and, for Swipe, projects the instance bounds onto the
 * vector. GetT maps a date to progress t, and the TryGet methods turn t into scale, vector and
 * colour; values that do not depend on t are cached, and reusing a cached value returns false.
 * Reset clears the caches and instance ids so Setup can run again.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;

public class CvsTask
{
    public readonly ProgrammeTask Task;
    public readonly int TaskId;
    public readonly DateTime Start;
    public readonly DateTime Finish;
    
    public readonly BimLinkVisualisationSetData Data;
    
    public TaskIfcBehaviourType Behaviour { get; private set; }
    public float TaskDuration { get; private set; }
    public BimLinkVisualisationStyle Style { get; private set; }
    public Vector3 CvsVector { get; private set; }
    
    public readonly Color StartColor;
    public readonly Color EndColor;

    public List<int> CurrentInstanceIds = new List<int>();
    private readonly List<int> _instanceIds = new List<int>();
    private float? _lastScale;
    private Color? _lastVector;
    private Color? _lastColour;
    private float _minDot;
    private float _maxDot;

    private Func<DateTime, float> _funcGetT;

    public CvsTask(ProgrammeTask task, BimLinkVisualisationSetData data)
    {
        Task = task;
        TaskId = task.UniqueId;
        Start = (DateTime)task.StartDateTime;
        Finish = (DateTime)task.FinishDateTime;
        Data = data;
        Style = data.Style;
        CvsVector = data.EffectVector.ToVector3();
        StartColor = data.StartColor.ToColor();
        EndColor = data.EndColor.ToColor();
    }

    public void GetCurrentChangedIds(HashSet<int> newInstanceIds, out List<int> removedIds, out List<int> gainedIds)
    {
        removedIds = new List<int>();
        gainedIds = new List<int>();
        // An empty new set removes all current ids; an empty current list gains all new ids;
        // otherwise both differences are taken. For example, current [1,2] and new {2,3} give
        // removed [1] and gained [3].
        if (newInstanceIds.IsNullOrEmpty())
        {
            removedIds.AddRange(CurrentInstanceIds);
            return;
        }
        
        if (CurrentInstanceIds.IsNullOrEmpty())
        {
            gainedIds.AddRange(newInstanceIds);
            return;
        }
        
        foreach (int currentId in CurrentInstanceIds)
        {
            if (!newInstanceIds.Contains(currentId))
            {
                removedIds.Add(currentId);
            }
        }
        
        foreach (int newId in newInstanceIds)
        {
            if (!CurrentInstanceIds.Contains(newId))
            {
                gainedIds.Add(newId);
            }
        }
    }
    
    public void UpdateCurrentInstanceIds(HashSet<int> newInstanceIds)
    {
        CurrentInstanceIds.Clear();
        
        if (!newInstanceIds.IsNullOrEmpty())
        {
            CurrentInstanceIds.AddRange(newInstanceIds);
        }
    }

    public void Setup(IProjectObject bim)
    {
        // Set the Behaviour
        for (int i = 0; i < Task.BimLinks.Count; i++)
        {
            TaskBimLinks taskBimLink = Task.BimLinks[i];
            ModelName taskBimLinkModelName = taskBimLink.ManagedModelName;
            if (bim.Data.ModelFileName.MatchesName(taskBimLinkModelName))
            {
                // Behaviour and vector come from the first link matching this model only; later
                // matches just add instance ids.
                if (_instanceIds.Count == 0)
                {
                    Behaviour = taskBimLink.BehaviourType;
                
                    if (Data.BimToEffectVector.TryGetValue(taskBimLinkModelName.Full, out VbVector3d effectVector))
                    {
                        CvsVector = effectVector.ToVector3();
                        Transform transform = bim.transform;
                        switch (Style)
                        {
                            case BimLinkVisualisationStyle.Move:
                                // Move treats the vector as a direction (no translation), Grow
                                // treats it as a point (with translation), and Swipe treats it as
                                // Euler angles turned into a world direction using the model
                                // rotation.
                                CvsVector = transform.TransformVector(CvsVector);
                                break;
                            case BimLinkVisualisationStyle.Grow:
                                CvsVector = transform.TransformPoint(CvsVector);
                                break;
                            case BimLinkVisualisationStyle.Swipe:
                                CvsVector = transform.rotation * Quaternion.Euler(CvsVector) * Vector3.back;
                                break;
                        }
                    }
                    else if (Style == BimLinkVisualisationStyle.Swipe)
                    {
                        // Without a per-model override, the Swipe angles from EffectVector give a
                        // direction that is not rotated by the model transform.
                        CvsVector = Quaternion.Euler(CvsVector) * Vector3.back;
                    }
                }

                _instanceIds.AddRange(taskBimLink.GetLinkedInstances(bim));
            }
        }

        TaskDuration = Data.TaskDuration;
        // Keeps TaskDuration within (0,1]: 1.5 or 0 become 1, while 0.25 stays.
        if (TaskDuration > 1 || TaskDuration <= 0)
            TaskDuration = 1f;

        // Any behaviour other than the three listed throws here.
        _funcGetT = Behaviour switch
        {
            TaskIfcBehaviourType.Construction => GetConstructionT,
            TaskIfcBehaviourType.Demolition => GetDemolitionT,
            TaskIfcBehaviourType.Temporary => GetTemporaryT,
            
            _ => throw new NotImplementedException($"Unhandled TaskIfcBehaviourType: {Behaviour}")
        };

        if (Style != BimLinkVisualisationStyle.Swipe)
            return;

        // Each of the eight world-space box corners is projected onto CvsVector. The smallest and
        // largest projections bound the swipe position that TryGetScale interpolates.
        if (bim.ModelLinker.TryGetInstanceBounds(_instanceIds, out Bounds bounds))
        {
            bounds = bim.transform.TransformBounds(bounds);

            _minDot = float.MaxValue;
            _maxDot = float.MinValue;
            
            for (int i = 0; i < 8; i++)
            {
                Vector3 extremity = i switch
                {
                    0 => bounds.min,
                    1 => bounds.min + Vector3.right * bounds.size.x,
                    2 => bounds.min + Vector3.up * bounds.size.y,
                    3 => bounds.min + Vector3.forward * bounds.size.z,
                    4 => bounds.max - Vector3.right * bounds.size.x,
                    5 => bounds.max - Vector3.up * bounds.size.y,
                    6 => bounds.max - Vector3.forward * bounds.size.z,
                    7 => bounds.max,
                    _ => throw new ArgumentException("Invalid index")
                };
                
                float dot = Vector3.Dot(extremity, CvsVector);

                if (dot < _minDot)
                    _minDot = dot;
                
                if (dot > _maxDot)
                    _maxDot = dot;
            }
        }
        else
        {
            Debug.LogWarning($"Unable to calculate bounds for BIM[{bim.Data.ModelFileName}]" +
                             $" changing {nameof(BimLinkVisualisationStyle)} from '{BimLinkVisualisationStyle.Swipe}' to '{BimLinkVisualisationStyle.None}'", bim.transform);
            // With no bounds, the task falls back to None, so TryGetScale and TryGetVector return
            // false. CvsSettings.Setup calls GetMode after this, so the mode bits reflect None.
            Style = BimLinkVisualisationStyle.None;
            return;
        }
    }

    public void Reset()
    {
        _lastScale = null;
        _lastVector = null;
        _lastColour = null;
        
        _funcGetT = null;
        
        _instanceIds.Clear();
    }

    public byte GetMode()
    {
        // Style sits from bit 4 and ColorMode from bit 6; bits 0–3 stay clear. For example, a
        // Style value of 2 and a ColorMode value of 1 give 32 | 64 = 96.
        return (byte)(0 | ((int)Style << 4) | ((int)Data.ColorMode << 6));
    }

    /// <summary>
    /// Gives 0 before Setup or after Reset, when no function is chosen.
    /// </summary>
    public float GetT(DateTime dateTime) => _funcGetT?.Invoke(dateTime) ?? 0;

    public float GetConstructionT(DateTime dateTime)
    {
        // Rises from 0 at Start to 1 after the TaskDuration fraction of the span, without
        // clamping. For example, on a 10-day task with TaskDuration 0.5, day 2.5 gives 0.5, day 5
        // gives 1 and day 10 gives 2.
        return (float)((dateTime - Start).TotalSeconds / ((Finish - Start).TotalSeconds * TaskDuration));
    }

    public float GetDemolitionT(DateTime dateTime)
    {
        float t = (float)((dateTime - Start).TotalSeconds / (Finish - Start).TotalSeconds);
        // Stays 1 until the last TaskDuration fraction, then falls to 0 at Finish. With
        // TaskDuration 0.25, raw t of 0.5 gives 1 and raw t of 0.875 gives 0.125 / 0.25 = 0.5.
        return t < (1f - TaskDuration) ? 1f : (1 - t) / TaskDuration;
    }

    public float GetTemporaryT(DateTime dateTime)
    {
        // Measured in half-spans, so t runs from 0 to 2. Progress ramps up over the first
        // TaskDuration, holds at 1, and ramps down over the last TaskDuration. With TaskDuration
        // 0.5, t of 0.25 gives 0.5, t of 1 gives 1 and t of 1.75 gives 0.5.
        double halfTime = (Finish - Start).TotalSeconds / 2;
        float t = (float)((dateTime - Start).TotalSeconds / halfTime);

        if (t < TaskDuration)
        {
            return t / TaskDuration;
        }

        if (t < 2 - TaskDuration)
        {
            return 1;
        }

        return (2 - t) / TaskDuration;
    }
    
    public bool TryGetScale(float t, out float scale)
    {
        if (Style == BimLinkVisualisationStyle.None)
        {
            scale = 0;
            return false;
        }

        if (Style == BimLinkVisualisationStyle.Swipe)
        {
            // Moves from _maxDot at t=0 to _minDot at t=1. It is unclamped, so t outside [0,1]
            // passes the bounds.
            scale = Mathf.LerpUnclamped(_minDot, _maxDot, 1 - t);
            return true;
        }

        if (_lastScale.HasValue)
        {
            scale = _lastScale.Value;
            return false;
        }

        // Scale is twice the largest absolute component, or 2 when the vector is zero. For
        // example, (3,-4,1) gives 8. The value is cached, so later calls return it with false.
        scale = Mathf.Abs(CvsVector.x);

        float maxAbs = Mathf.Abs(CvsVector.y);
    
        if (maxAbs > scale)
            scale = maxAbs;
    
        maxAbs = Mathf.Abs(CvsVector.z);
    
        if (maxAbs > scale)
            scale = maxAbs;

        if (scale == 0)
            scale = 1;

        scale *= 2;

        _lastScale = scale;
        return true;
    }

    public bool TryGetVector(float t, float scale, out Color vector)
    {
        if (Style == BimLinkVisualisationStyle.None)
        {
            vector = default;
            return false;
        }

        if (Style == BimLinkVisualisationStyle.Swipe)
        {
            if (_lastVector.HasValue)
            {
                vector = _lastVector.Value;
                return false;
            }

            // The Swipe direction comes from a rotation of a unit vector, so each component maps
            // from [-1,1] to [0,1]. For example, (0,0,-1) becomes (0.5,0.5,0).
            vector.r = (CvsVector.x / 2) + 0.5f;
            vector.g = (CvsVector.y / 2) + 0.5f;
            vector.b = (CvsVector.z / 2) + 0.5f;
            vector.a = 1;

            _lastVector = vector;
        }
        else
        {
            // Dividing by the scale from TryGetScale maps components into [0,1]. For example,
            // (3,-4,1) with scale 8 gives (0.875,0,0.625). Alpha is 1−t for Move and t otherwise.
            vector.r = (CvsVector.x / scale) + 0.5f;
            vector.g = (CvsVector.y / scale) + 0.5f;
            vector.b = (CvsVector.z / scale) + 0.5f;
            vector.a = Style == BimLinkVisualisationStyle.Move ? 1 - t : t;
        }

        return true;
    }

    public bool TryGetColour(float t, out Color color)
    {
        // Tint mode never computes a colour; it returns white with false.
        if (_lastColour.HasValue || Data.ColorMode == BimLinkVisualisationColorMode.Tint)
        {
            color = _lastColour ?? Color.white;
            return false;
        }

        if (StartColor == EndColor)
        {
            _lastColour = StartColor;
            color = StartColor;
            return true;
        }

        // Color.Lerp clamps t to [0,1], so colours stay between the two ends.
        color = Color.Lerp(StartColor, EndColor, t);
        return true;
    }
}
