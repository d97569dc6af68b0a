/*
 * Links one CvsTask to the per-instance buffers of a model's BimCvsSettings. Setup and Dispose OR
 * in or clear the task's mode bits in ModeData for its current instances and flag ModeChanges.
 * Mark records that values must be rewritten, optionally diffing instance ids first. Apply runs
 * only while marked: it writes scale, vector and colour to every current instance, then clears the
 * mark. Reset disposes but keeps the mark, so the next Apply rewrites after a new Setup.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class CvsSettings : IDisposable
{
    public readonly CvsTask CvsTask;
    public readonly BimCvsSettings BimSettings;

    public bool IsSetup { get; private set; }
    public bool IsMarked { get; private set; }
    private List<int> _gainedIds;

    public void Mark(HashSet<int> currentInstanceIds, bool regatherLinks)
    {
        if (regatherLinks)
        {
            // Removed ids lose their mode bits at once. Gained ids are kept in _gainedIds and get
            // their bits and values in the next Apply.
            CvsTask.GetCurrentChangedIds(currentInstanceIds, out List<int> removedIds, out _gainedIds);

            DisposeElements(removedIds);
                
            CvsTask.UpdateCurrentInstanceIds(currentInstanceIds);
        }
        
        Mark();
    }

    public void Mark()
    {
        IsMarked = true;
    }

    public void SetupElements(List<int> instanceIds)
    {
        if (instanceIds.IsNullOrEmpty() || !BimSettings.IsModeValid)
            return;

        byte mode = CvsTask.GetMode();

        for (int i = 0; i < instanceIds.Count; i++)
        {
            // ModeData is indexed by instance id; OR lets several tasks' bits share one byte.
            BimSettings.ModeData[instanceIds[i]] |= mode;
        }
    }

    public void DisposeElements(List<int> instanceIds)
    {
        if (instanceIds.IsNullOrEmpty() || !BimSettings.IsModeValid)
            return;
        
        byte mode = CvsTask.GetMode();

        for (int i = 0; i < instanceIds.Count; i++)
        {
            // Clears this task's bits; ids whose bits were already cleared stay cleared.
            BimSettings.ModeData[instanceIds[i]] &= (byte)~mode;
        }
    }

    public CvsSettings(CvsTask cvsTask, BimCvsSettings bimSettings)
    {
        CvsTask = cvsTask;
        BimSettings = bimSettings;
    }
    
    public void Setup()
    {
        if (IsSetup)
            return;

        IsSetup = true;

        CvsTask.Setup(BimSettings.Bim);

        SetupElements(CvsTask.CurrentInstanceIds);
        
        BimSettings.ModeChanges = true;
    }

    public void Dispose()
    {
        IsMarked = false;
        
        if (!IsSetup)
            return;
        
        DisposeElements(CvsTask.CurrentInstanceIds);

        CvsTask.Reset();

        IsSetup = false;
        
        BimSettings.ModeChanges = true;
    }

    public void Reset()
    {
        bool isMarked = IsMarked;
        
        Dispose();
        
        IsMarked = isMarked;
    }

    public void Apply(DateTime dateTime, ref bool isTransparent)
    {
        if (!IsMarked)
            return;
        
        // Gained ids force every write even when a TryGet call returns false. For example, a
        // cached scale still reaches newly linked instances.
        bool apply = !_gainedIds.IsNullOrEmpty();

        if (apply)
            SetupElements(_gainedIds);

        float t = CvsTask.GetT(dateTime);

        if (CvsTask.TryGetScale(t, out float scale) || apply)
        {
            SetData(BimSettings.ScaleData, (half)scale);
            BimSettings.ScaleChanges = true;
        }

        if (CvsTask.TryGetVector(t, scale, out Color vector) || apply)
        {
            SetData(BimSettings.VectorData, (Color32)vector);
            BimSettings.VectorChanges = true;
        }

        if (CvsTask.TryGetColour(t, out Color color) || apply)
        {
            SetData(BimSettings.ColorData, (Color32)color);
            BimSettings.ColorChanges = true;
        }

        // color is filled even when TryGetColour returns false (white in Tint mode, alpha 1), so
        // only a computed colour with alpha below 1 sets transparency.
        isTransparent |= color.a < 1;

        IsMarked = false;
    }

    private void SetData<T>(Unity.Collections.NativeArray<T> data, T value) where T : struct
    {
        for (int i = 0; i < CvsTask.CurrentInstanceIds.Count; i++)
        {
            // Every current instance receives the same value.
            data[CvsTask.CurrentInstanceIds[i]] = value;
        }
    }
}
