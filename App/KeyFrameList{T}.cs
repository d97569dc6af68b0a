/*
 * Keeps a list of key frames in ascending date order and snaps every date through Trim.TrimDate,
 * so lookups match on trimmed boundaries. Add, Remove and every lookup locate frames with
 * List.BinarySearch, which uses the default ordering of T. Moves and renormalization take frames
 * out, change their dates, and put them back through Add so the order is kept. Every list of the
 * same T shares one static search frame and one static scratch list, and each call overwrites
 * them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

public class KeyFrameList<T> : KeyFrameList
    where T : KeyFrame<T>, new()
{

    /// <summary>
    /// A reusable probe for BinarySearch. Its DateTime is overwritten before each search, and all
    /// instances of this closed generic type share it.
    /// </summary>
    static readonly T searchFrame = new T();

    /// <summary>
    /// This is the serialized storage. It must stay sorted by trimmed date, or BinarySearch returns
    /// wrong indexes.
    /// </summary>
    [JsonProperty]
    List<T> KeyFrames { get; set; }


    [JsonIgnore]
    public int Count { get { return this.KeyFrames.Count; } }

    [JsonIgnore]
    public T this[int index]
    {
        get { return this.KeyFrames[index]; }
    }


    public List<T>.Enumerator GetEnumerator()
    {
        return this.KeyFrames.GetEnumerator();
    }

    /// <summary>
    /// No parameter constructor to suppot Json
    /// </summary>
    private KeyFrameList()
    {

    }

    public KeyFrameList(DateTimeTrim trim)
    {
        this.Trim = trim;
        this.KeyFrames = new List<T>();
    }

    /// <summary>
    /// A null source gives an empty list and leaves Trim unset. Otherwise each frame is copied
    /// through Copy, so the new list shares no frame objects with the source.
    /// </summary>
    public KeyFrameList(KeyFrameList<T> copyFrom)
    {
        if (copyFrom == null)
        {
            this.KeyFrames = new List<T>();
            return;
        }

        this.Trim = copyFrom.Trim;

        List<T> otherFrames = copyFrom.KeyFrames;
        int count = otherFrames.Count;
        this.KeyFrames = new List<T>(count);

        for (int kf = 0; kf < count; kf++)
        {
            this.KeyFrames.Add(otherFrames[kf].Copy());
        }

    }

    /// <summary>
    /// Trimming changes the caller's frame in place. A negative BinarySearch result is the
    /// complement of the insertion point: with frames at 1 and 3, adding 2 returns -2, and ~(-2) =
    /// 1, so the frame goes between them. On an exact match, the frame is either merged through
    /// UpdateFrom or replaced outright.
    /// </summary>
    public void Add(bool updateExisting, T keyFrame)
    {
        //make sure this is on the boundary
        keyFrame.DateTime = this.Trim.TrimDate(keyFrame.DateTime);

        if (this.KeyFrames.Count == 0)
        {
            this.KeyFrames.Add(keyFrame);
            return;
        }
        int index = this.KeyFrames.BinarySearch(keyFrame);
        if (index < 0)
        {
            index = ~index;
            this.KeyFrames.Insert(index, keyFrame);
            return;
        }
        if (updateExisting)
        {
            //update existing
            KeyFrames[index].UpdateFrom(keyFrame);
        }
        else
        {
            //replace
            KeyFrames[index] = keyFrame;
        }
    }

    /// <summary>
    /// Sets Interpolate.from on the frame at each period's start and Interpolate.to on the frame at
    /// its finish. Returns true only if at least one flag actually changed.
    /// </summary>
    internal bool SetLinked(bool linked, List<DateTimePeriod> linkPeriods)
    {
        if (this.KeyFrames.Count <= 0)
        {
            return false;
        }

        bool anyChanged = false;
        for (int period = 0; period < linkPeriods.Count; period++)
        {
            DateTimePeriod p = linkPeriods[period];
            T kf;
            if (TryGetExact(p.StartDateTime, out kf) >= 0)
            {
                if (kf.Interpolate.from != linked)
                {
                    kf.Interpolate.from = linked;
                    anyChanged = true;
                }
            }
            if (TryGetExact(p.FinishDateTime, out kf) > 0)
            {
                if (kf.Interpolate.to != linked)
                {
                    kf.Interpolate.to = linked;
                    anyChanged = true;
                }
            }
            
        }
        return anyChanged;
    }


    public bool Remove(DateTime dateTime)
    {
        if (this.KeyFrames.Count <= 0)
        {
            return false;
        }
        // Trimming first lets an untrimmed time find the frame stored at its boundary.
        KeyFrameList<T>.searchFrame.DateTime = this.Trim.TrimDate(dateTime);
        int index = KeyFrames.BinarySearch(KeyFrameList<T>.searchFrame);
        if (index < 0)
        {
            return false;
        }
        KeyFrames.RemoveAt(index);
        return true;
    }


    /// <summary>
    /// The frame is removed and then re-added so it lands in its sorted slot. Add trims the new
    /// date, and any frame already at that date is replaced.
    /// </summary>
    public bool Move(DateTime oldDateTime, DateTime newDateTime)
    {
        int index;
        T keyFrame;
        index = this.TryGetExact(oldDateTime, out keyFrame);
        if (index >= 0)
        {
            KeyFrames.RemoveAt(index);
            keyFrame.DateTime = newDateTime;
            this.Add(false, keyFrame);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A scratch buffer shared by every list of the same T. It is cleared at the start and end of
    /// each use.
    /// </summary>
    static List<T> moveKeyFrameList = new List<T>(100);

    /// <summary>
    /// Every matching frame is removed before any is re-added. For example, with frames at 10:00
    /// and 11:00 moved by one hour, re-adding 10:00 first would otherwise replace the 11:00 frame
    /// before it moved. A moved frame can still replace an unmoved frame it lands on.
    /// </summary>
    public bool Move(List<DateTime> oldDateTimes, TimeSpan moveSpan)
    {
        moveKeyFrameList.Clear();
        foreach (DateTime oldDateTime in oldDateTimes)
        {
            int index;
            T keyFrame;

            index = this.TryGetExact(oldDateTime, out keyFrame);
            if (index > -1)
            {
                this.KeyFrames.RemoveAt(index);
                moveKeyFrameList.Add(keyFrame);
            }
        }
        if (moveKeyFrameList.Count <= 0)
        {
            return false;
        }

        for (int i = 0; i < moveKeyFrameList.Count; i++)
        {
            T keyFrame = moveKeyFrameList[i];
            keyFrame.DateTime = (DateTime)keyFrame.DateTime + moveSpan;
            this.Add(false, keyFrame);
        }
        moveKeyFrameList.Clear();
        return true;
    }

    /// <summary>
    /// The list is drained from the end, so the scratch list holds the frames in reverse order.
    /// Each frame is then mapped proportionally. For example, with an old range of 0:00–10:00, a
    /// frame at 5:00 gives 0.5, which becomes 10:00 in a new range of 0:00–20:00.
    /// </summary>
    public void RenormalizeDates(DateTime oldMin, DateTime oldMax, DateTime newMin, DateTime newMax)
    {
        moveKeyFrameList.Clear();

        for (int i = this.Count-1; i >=0; i--)
        {
            T keyFrame = this.KeyFrames[i];
            this.KeyFrames.RemoveAt(i);
            moveKeyFrameList.Add(keyFrame);
        }
        if (moveKeyFrameList.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < moveKeyFrameList.Count; i++)
        {
            T keyFrame = moveKeyFrameList[i];
            double percentage = DateTimeToPercentage(keyFrame.DateTime, oldMin, oldMax);
            keyFrame.DateTime = PercentageToDateTime(percentage, newMin, newMax);
            
            this.Add(false, keyFrame);
        }
        moveKeyFrameList.Clear();
    }

    /// <summary>
    /// Returns 0 at startDate and 1 at endDate. Dates outside the range give values below 0 or
    /// above 1. An empty range divides by zero, which in double arithmetic yields NaN or infinity.
    /// </summary>
    public static double DateTimeToPercentage(DateTime targetDate, DateTime startDate, DateTime endDate)
    {
        double endMins = (endDate - startDate).TotalMinutes;
        double mins = (targetDate - startDate).TotalMinutes;
        return mins / endMins;
    }

    public static DateTime PercentageToDateTime(double percentage, DateTime startDate, DateTime endDate)
    {
        double endMins = (endDate - startDate).TotalMinutes;
        return startDate.AddMinutes(endMins*percentage);
    }

    /// <summary>
    /// The copy is made at the untrimmed oldDateTime passed in, not at the stored frame's date.
    /// </summary>
    public bool Copy(DateTime oldDateTime, out T keyframeCopy)
    {
        T keyframe;
        if (this.TryGetExact(oldDateTime, out keyframe) >= 0)
        {
            keyframeCopy = keyframe.CopyToDateTime(oldDateTime);
            return true;
        }
        keyframeCopy = null;
        return false;
    }

    public bool HasKeyForDateTime(DateTime dateTime)
    {
        if (this.KeyFrames.Count <= 0)
        {
            return false;
        }
        KeyFrameList<T>.searchFrame.DateTime = this.Trim.TrimDate(dateTime);

        int index = KeyFrames.BinarySearch(KeyFrameList<T>.searchFrame);
        if (index < 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the index of the matching frame, or -1 with a null frame when there is no exact
    /// match.
    /// </summary>
    public int TryGetExact(DateTime dateTime, out T keyFrame)
    {
        keyFrame = null;
        if (this.KeyFrames.Count <= 0)
        {
            return -1;
        }
        KeyFrameList<T>.searchFrame.DateTime = this.Trim.TrimDate(dateTime);

        int index = KeyFrames.BinarySearch(KeyFrameList<T>.searchFrame);
        if (index < 0)
        {
            return -1;
        }
        keyFrame = KeyFrames[index];
        return index;
    }

    /// <summary>
    /// Falls back to the latest frame before the time. For example, with frames at 1 and 3, a query
    /// of 2 gives insertion point 1 and returns the frame at 1. A query of 0 returns false.
    /// </summary>
    public bool TryGetNearest(DateTime dateTime, out T keyFrame)
    {
        keyFrame = null;
        if (this.KeyFrames.Count <= 0)
        {
            return false;
        }
        KeyFrameList<T>.searchFrame.DateTime = this.Trim.TrimDate(dateTime);

        int index = KeyFrames.BinarySearch(KeyFrameList<T>.searchFrame);
        if (index < 0)
        {
            index = ~index;

            //are we less than the first item?
            if (index <= 0)
            {
                return false;
            }
            keyFrame = KeyFrames[index-1];
            return true;
        }
        keyFrame = KeyFrames[index];
        return true;
    }

}

public partial class KeyFrameList
{
    /// <summary>
    /// Reports the runtime type's name, such as the closed generic name for a
    /// KeyFrameList&lt;T&gt;.
    /// </summary>
    public override string ToString()
    {
        return this.GetType().Name;
    }
}
