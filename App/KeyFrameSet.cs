/*
 * Stores a date-ordered list of resource key frames, each optionally tied by index to a parent
 * GUID, and keeps the links between neighbouring frames consistent as frames are added, moved,
 * removed or re-parented. Every mutating method reports the batch ID of each frame it touches
 * through a delegate. Outside a ChangeTracking session that delegate throws, so edits have to
 * happen while a tracker is alive. The tracker gathers the touched IDs into groups of ten and
 * exports each group as a columnar Data snapshot, and ApplyKeyFrameSetBatch writes such a snapshot
 * back into a set. Lookups use binary search on the sorted list, and TryGetInterpolatedKeyFrame
 * blends two neighbouring frames and can resolve the result into world space through the parent's
 * transformer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using static ITransformer;

/// <summary>
/// Frames are kept sorted so that List.BinarySearch works. Each frame's TransformBefore is
/// expressed in the space of the previous frame's parent, and the Add, Move and Remove paths below
/// recompute it whenever a parent boundary moves.
/// </summary>
public class KeyFrameSet
{
    public static readonly KeyFrameSet Factory = new KeyFrameSet();

    /// <summary>
    /// Describes one group of batch IDs, from BatchIdStart up to BatchIdStart + BatchCount - 1,
    /// with a snapshot from the tracked set and an optional snapshot from a comparison set.
    /// </summary>
    public readonly struct ChangeBatch
    {
        public readonly int BatchIdStart;
        public readonly int BatchCount;
        public readonly Data NewBatch;
        public readonly Data OldBatch;

        public ChangeBatch(int batchIdStart, int batchCount, Data newBatch, Data oldBatch)
        {
            BatchIdStart = batchIdStart;
            BatchCount = batchCount;
            NewBatch = newBatch;
            OldBatch = oldBatch;
        }

        /// <summary>
        /// Data declares no Equals override, so two batches are equal only when they hold the same
        /// Data objects, not merely equal contents.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ChangeBatch other)
                return BatchIdStart == other.BatchIdStart && 
                    BatchCount == other.BatchCount &&
                    EqualityComparer<Data>.Default.Equals(NewBatch, other.NewBatch) &&
                    EqualityComparer<Data>.Default.Equals(OldBatch, other.OldBatch);

            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(BatchIdStart, BatchCount, NewBatch, OldBatch);
        }
    }


    /// <summary>
    /// Creating a tracker immediately replaces the set's batch-ID delegates, and Dispose puts the
    /// throwing defaults back. A second tracker on the same set overwrites the first one's
    /// delegates, and disposing either of them restores the defaults.
    /// </summary>
    public class ChangeTracking : IDisposable
    {
        public readonly KeyFrameSet KeyFrameSet;
        /// <summary>
        /// Batch IDs already in use or already handed out during this session. IDs of frames
        /// removed during the session stay in it, so they are not reissued until a new session
        /// starts.
        /// </summary>
        private HashSet<int> _batchIdSet;
        /// <summary>
        /// Every batch ID reported through AddChange since tracking started. Duplicates collapse
        /// because this is a set.
        /// </summary>
        private HashSet<int> _changedbatchIds;

        /// <summary>
        /// Width of the ID groups produced by GetChangeBatches.
        /// </summary>
        public const int BatchCount = 10;

        /// <summary>
        /// Installed as the set's default delegate, so adding a new frame without a tracker fails
        /// with this exception.
        /// </summary>
        public static int DefaultNextBachId()
            => throw new ApplicationException("You are attempting to generate a new KeyFrame batchId without change tracking.");

        public static void DefaultAddChange(int batchId)
            => throw new ApplicationException("You are attempting to modify a KeyFrameSet without change tracking.");

        public bool HasTrackedChanges 
            => !_changedbatchIds.IsNullOrEmpty();

        /// <summary>
        /// Warning: the contents of this collection are volatile and should not be refered to beyound the scope of the tracking.
        /// </summary>
        public IEnumerable<int> ChangedBatchIds
            => _changedbatchIds;
        
        /// <summary>
        /// Meant to be scoped with using, because the set's delegates stay redirected to this
        /// object until Dispose.
        /// </summary>
        public ChangeTracking(KeyFrameSet keyFrameSet)
        {
            KeyFrameSet = keyFrameSet;

            StartChangeTracking();
        }

        /// <summary>
        /// This is an iterator, so nothing runs until it is enumerated. It reads _changedbatchIds,
        /// which Dispose releases, so it has to be consumed before the tracker is disposed.
        /// </summary>
        public IEnumerable<ChangeBatch> GetChangeBatches(KeyFrameSet currentSet)
        {
            var batchIdStartSet = ObjectPool.AcquireSet<int>();
            foreach (var batchId in _changedbatchIds)
            {
                // Rounds the ID down to the start of its group. For example, ID 27 gives 27 - 7 =
                // 20, a batch covering IDs 20 to 29. The pooled set makes sure each group is
                // emitted once even when several of its IDs changed.
                var batchIdStart = batchId - (batchId % BatchCount);
                
                if (batchIdStartSet.Add(batchIdStart))
                {
                    var newBatch = Data.FromBatch(KeyFrameSet, batchIdStart, BatchCount);
                    // With no comparison set, OldBatch is null and only the new state is exported.
                    var oldBatch = currentSet == null ? null : Data.FromBatch(currentSet, batchIdStart, BatchCount);

                    yield return new ChangeBatch(batchIdStart, BatchCount, newBatch, oldBatch);
                }
            }
            ObjectPool.Release(batchIdStartSet);
        }

        public void Dispose()
            => StopChangeTracking();

        /// <summary>
        /// The existing IDs are captured before the delegates are swapped, so NextBatchId never
        /// reissues an ID a frame already has.
        /// </summary>
        private void StartChangeTracking()
        {
            _changedbatchIds = ObjectPool.AcquireSet<int>();
            AcquireBatchIdSet();

            KeyFrameSet._nextBatchIdFunc = NextBatchId;
            KeyFrameSet._addChangeAction = AddChange;
        }

        /// <summary>
        /// Collects the BatchIndex of every current frame. This is a linear pass over the set.
        /// </summary>
        private void AcquireBatchIdSet()
        {
            _batchIdSet = ObjectPool.AcquireSet<int>();
            var batchIds = KeyFrameSet.Count;
            for (int i = 0; i < batchIds; ++i)
                _batchIdSet.Add(KeyFrameSet[i].BatchIndex);
        }

        private void AddChange(int batchId)
            => _changedbatchIds.Add(batchId);

        /// <summary>
        /// Returns the smallest non-negative ID not yet in the set. For example, if IDs 0, 1 and 3
        /// are taken, it returns 2.
        /// </summary>
        private int NextBatchId()
        {
            var temporaryBatchIdSet = _batchIdSet == null;
            if (temporaryBatchIdSet)
                AcquireBatchIdSet();

            var batchId = 0;
            for (; _batchIdSet.Contains(batchId); ++batchId) ;

            // If the set was built just for this call, it is released again. Otherwise the chosen
            // ID is reserved so the next call cannot return it.
            if (temporaryBatchIdSet)
                ObjectPool.Release(ref _batchIdSet);
            else
                _batchIdSet.Add(batchId);

            return batchId;
        }

        /// <summary>
        /// Restores the throwing defaults before releasing the pooled sets. Any AddChange after
        /// disposal then fails loudly instead of writing to a released set.
        /// </summary>
        private void StopChangeTracking()
        {
            KeyFrameSet._nextBatchIdFunc = DefaultNextBachId;
            KeyFrameSet._addChangeAction = DefaultAddChange;

            ObjectPool.Release(ref _changedbatchIds);
            ObjectPool.Release(ref _batchIdSet);
        }
    }


    /// <summary>
    /// Result of TryGetInterpolatedKeyFrame. It holds the blended frame, the animation keys of the
    /// two source frames, and the blend factor t, which is 0 when no blending happened.
    /// </summary>
    public struct InterpolatedKeyFrame
    {
        public ResourceKeyFrame keyFrame;
        public Dictionary<string, float> beforeKeys;
        public Dictionary<string, float> afterKeys;
        public double t;

        /// <summary>
        /// TryGetInterpolatedKeyFrame assigns the same dictionary to both sides when it returns a
        /// held frame. The reference comparison therefore reports false in that case even if
        /// Interpolate is set.
        /// </summary>
        public readonly bool HasInterpolationKeys
            => keyFrame.Interpolate &&
                (beforeKeys != null) &&
                (afterKeys != null) &&
                beforeKeys != afterKeys;
    }


    /// <summary>
    /// These two values are recognised as sentinel parent arguments to AddOrSet. "!" leaves the
    /// frame's parent and transforms untouched. "*" takes the parent and the Interpolate flag from
    /// the neighbouring frame.
    /// </summary>
    public const string ParentDontModifyKeyFrame = "!";
    public const string ParentCopyNeighborDetails = "*";
    public const DateTimeTrim DefaultTrim = DateTimeTrim.Minute;

    public DateTimeTrim Trim { get; protected set; } = DateTimeTrim.Minute;

    [JsonIgnore]
    public Transformers Transformers => Transformers.Instance;

    /// <summary>
    /// These are legacy serialized lists. MigrateOldData converts them into _keyFrames after
    /// deserialization and then nulls them, so NullValueHandling.Ignore keeps them out of any later
    /// output.
    /// </summary>
    [Obsolete]
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public KeyFrameList<PositionKeyFrame> Positions { get; private set; }

    [Obsolete]
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public KeyFrameList<RotationKeyFrame> Rotations { get; private set; }

    [Obsolete]
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public KeyFrameList<AnimationStateKeyFrame> AnimationStates { get; private set; }

    /// <summary>
    /// Kept in date order. Several lookups rely on this through BinarySearch, and Validate warns
    /// when the order is broken.
    /// </summary>
    [JsonProperty]
    private readonly List<ResourceKeyFrame> _keyFrames = new List<ResourceKeyFrame>();
    public ResourceKeyFrame this[int index] 
        => _keyFrames[index];
    [JsonIgnore]
    public int Count 
        => _keyFrames.Count;

    /// <summary>
    /// Frames refer to parents by position in this list, with -1 meaning no parent. That is why
    /// RemoveParentIfUnused renumbers frames after a removal.
    /// </summary>
    [JsonProperty]
    private readonly List<string> _parentGuids = new List<string>();
    [JsonIgnore]
    public IEnumerable<string> ParentGuids
        => _parentGuids as IEnumerable<string>;
    [JsonIgnore]
    public int ParentCount 
        => _parentGuids.Count;

    /// <summary>
    /// The first and last dates span the whole set only because the list is sorted. An empty set
    /// gives null.
    /// </summary>
    [JsonIgnore]
    public DateTimePeriod? Bounds
        => _keyFrames.Count > 0
            ? new DateTimePeriod(_keyFrames[0].DateTime, _keyFrames[_keyFrames.Count - 1].DateTime)
            : (DateTimePeriod?)null;

    /// <summary>
    /// set via KeyFrameSet.ChangeTracking
    /// </summary>
    private Action<int> _addChangeAction = ChangeTracking.DefaultAddChange;
    /// <summary>
    /// set via KeyFrameSet.ChangeTracking
    /// </summary>
    private Func<int> _nextBatchIdFunc = ChangeTracking.DefaultNextBachId;
    /// <summary>
    /// Every mutation goes through these two wrappers, so a set without an active ChangeTracking
    /// throws an ApplicationException on the first change.
    /// </summary>
    private void AddChange(int batchId) => _addChangeAction(batchId);
    private int NextBatchId => _nextBatchIdFunc();


    public ChangeTracking GetChangeTracking()
        => new ChangeTracking(this);


    public KeyFrameSet()
    {
    }

    /// <summary>
    /// The set takes over the Data's key frame list object directly instead of copying it, so later
    /// edits to the set also show up in data.KeyFrames.
    /// </summary>
    public KeyFrameSet(Data data)
    {
        Trim = data.Trim;
        _parentGuids = data.ParentGuids ?? new List<string>();
        _keyFrames = data.KeyFrames ?? new List<ResourceKeyFrame>();
    }

    /// <summary>
    /// Frames are cloned one by one, and the GUID strings are copied into a new list. The change
    /// delegates are not copied, so the clone starts with the throwing defaults.
    /// </summary>
    private KeyFrameSet(KeyFrameSet copyFrom)
    {
        Trim = copyFrom.Trim;
        if (copyFrom._keyFrames != null)
        {
            for (int i = 0; i < copyFrom._keyFrames.Count; i++)
                _keyFrames.Add(copyFrom._keyFrames[i].Clone());
        }
        _parentGuids.AddRange(copyFrom._parentGuids);
    }

    public KeyFrameSet Clone() => new KeyFrameSet(this);

    /// <summary>
    /// Replaces the frames whose batch IDs lie in the range [batchIdStart, batchIdStart +
    /// batchSize) with the frames from the snapshot that carry those IDs. For example, start 20 and
    /// size 10 covers IDs 20 to 29. These edits act on the list directly and do not report changes.
    /// </summary>
    public void ApplyKeyFrameSetBatch(Data data, int batchIdStart, int batchSize)
    {
        RemoveInvalidData();

        // The parent list is replaced wholesale by the snapshot's full list, which Data.FromBatch
        // copies in its entirety. This keeps the parent indices of incoming frames valid. With a
        // null snapshot the list ends up empty and every frame in the range is removed.
        _parentGuids.Clear();
        if (!(data?.ParentGuids).IsNullOrEmpty())
            _parentGuids.AddRange(data.ParentGuids);

        var otherKeyFrames = data?.KeyFrames;
        var batchIdEnd = batchIdStart + batchSize;
        for(int batchId = batchIdStart; batchId < batchIdEnd;  batchId++)
        {
            var ourIndex = _keyFrames.FindIndex(kf => kf.BatchIndex == batchId);
            var theirIndex = otherKeyFrames?.FindIndex(kf => kf.BatchIndex == batchId) ?? -1;
            if (ourIndex < 0 && theirIndex < 0)
                continue;

            // An ID that exists only on our side is deleted. One that exists on their side
            // replaces ours after its date is trimmed to this set's precision.
            if (theirIndex < 0)
                _keyFrames.RemoveAt(ourIndex);
            else
            {
                var other = otherKeyFrames[theirIndex];
                other.DateTime = Trim.TrimDate(other.DateTime);

                if (ourIndex >= 0)
                    _keyFrames.RemoveAt(ourIndex);
                InsertOrUpdate(other);
            }
        }
    }

    /// <summary>
    /// A search hit overwrites the frame at that date, so an incoming frame can displace a frame
    /// from outside the batch that shares its trimmed date. A miss inserts at the complement of the
    /// result, which keeps the list ordered.
    /// </summary>
    private void InsertOrUpdate(ResourceKeyFrame keyFrame)
    {
        var index = BinarySearchDate(keyFrame);
        if (index < 0)
            _keyFrames.Insert(~index, keyFrame);
        else
            _keyFrames[index] = keyFrame;
    }

    [OnDeserialized()]
    private void MigrateOldData(StreamingContext context)
    {
        // Dont support hour based interpolation anymore, only minute spans.
        // Data created before they were automatically trimmed,
        // this needs to be applied to existing key frames.
        if (Trim == DateTimeTrim.Hour)
            Trim = DateTimeTrim.Minute;

        // Migration only runs when no current-format frames were deserialized. Positions and
        // rotations are paired by index up to the shorter list, and animation states are attached
        // only where one exists at that index.
        if (_keyFrames.Count <= 0)
        {
            var positionsCount = Positions?.Count ?? 0;
            var rotationsCount = Rotations?.Count ?? 0;
            var animationStateCount = AnimationStates?.Count ?? 0;
            var count = Math.Min(positionsCount, rotationsCount);
            if (count != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var position = Positions[i];
                    var animations = i < animationStateCount ? AnimationStates[i].AnimationKeys : null;
                    // The list index becomes the batch ID, which gives legacy frames unique,
                    // non-negative IDs.
                    _keyFrames.Add(new ResourceKeyFrame(Trim.TrimDate(position.DateTime), position.Interpolate.from, new VbTransform(position.Position, Rotations[i].Rotation), animations, -1, 0)
                    {
                        BatchIndex = i,
                    });
                }

                RemoveInvalidData();
            }
        }

        Positions = null;
        Rotations = null;
        AnimationStates = null;
    }

    /// <summary>
    /// Deletes every frame whose IsValid is false. Change reporting is replaced with a no-op only
    /// after the first invalid frame is found, so this also works on a set that has no tracker.
    /// Exceptions are logged and swallowed.
    /// </summary>
    private void RemoveInvalidData()
    {
        var addChange = _addChangeAction;
        try
        {
            // Bypass changing tracking prior to removal.
            var removedDataDetected = false;
            // Loop in reverse order, to avoid unnecessary hierarchy adjustments.
            for (int i = _keyFrames.Count - 1; i >= 0; i--)
            {
                if (_keyFrames[i].IsValid)
                    continue;

                if (!removedDataDetected)
                {
                    removedDataDetected = true;
                    // This also silences the AddChange calls made inside Remove and its neighbour
                    // fix-ups, which would otherwise throw without a tracker.
                    _addChangeAction = (int _) => { };
                }

                Remove(i);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
        finally
        {
            // The previous delegate is always restored, so a tracker attached before the call
            // keeps receiving later changes.
            _addChangeAction = addChange;
        }
    }

    /// <summary>
    /// Trims the query the same way AddOrSet trims stored dates before searching, unlike
    /// IsParentChange and TryGetExact, which search the date as given.
    /// </summary>
    public bool HasKeyForTrimmedDateTime(DateTime dateTime)
        => BinarySearchDate(Trim.TrimDate(dateTime)) >= 0;

    /// <summary>
    /// Returns true when the frame at exactly this date has a different parent from the frame
    /// before it. The first frame counts as a change only if it has a parent at all.
    /// </summary>
    public bool IsParentChange(DateTime dateTime)
    {
        var index = BinarySearchDate(dateTime);
        if (index < 0)
            return false;

        var keyFrame = _keyFrames[index];

        if (index == 0)
            return keyFrame.ParentIndex >= 0;

        var prevKeyFrame = _keyFrames[index - 1];
        return keyFrame.ParentIndex != prevKeyFrame.ParentIndex;
    }

    /// <summary>
    /// Searches with a probe frame that carries only the date, so the result follows
    /// List.BinarySearch conventions: the index on a hit, or the bitwise complement of the
    /// insertion point on a miss.
    /// </summary>
    private int BinarySearchDate(DateTime dateTime)
        => BinarySearchDate(new ResourceKeyFrame { DateTime = dateTime });

    private int BinarySearchDate(ResourceKeyFrame keyFrame)
        => _keyFrames.BinarySearch(keyFrame);

    public bool TryGetExact(DateTime dateTime, out ResourceKeyFrame keyFrame)
    {
        var index = BinarySearchDate(dateTime);
        if (index < 0)
        {
            keyFrame = default;
            return false;
        }
        keyFrame = _keyFrames[index];
        return true;
    }

    /// <returns>The index of the key frame at index of the input, otherwise before.</returns>
    public int IndexAtOrBefore(DateTime dateTime)
    {
        if (_keyFrames.Count <= 0)
            return -1;
        var index = BinarySearchDate(dateTime);
        if (index >= 0)
            return index;
        // Example with frames at 1:00 and 2:00. A query for 1:30 gets ~1 back from the search,
        // giving insertion point 1 and a result of 0. A query for 0:30 gets ~0, giving -1 because
        // nothing lies at or before it.
        index = ~index;
        if (index <= 0)
            return -1;
        return index - 1;
    }

    /// <summary>
    /// Same lookup as IndexAtOrBefore, but it hands back the frame and reports false when the date
    /// is before the first frame or the set is empty.
    /// </summary>
    public bool TryGetAtOrBefore(DateTime dateTime, out ResourceKeyFrame keyFrame)
    {
        var index = IndexAtOrBefore(dateTime);
        if (index < 0)
        {
            keyFrame = default;
            return false;
        }
        keyFrame = _keyFrames[index];
        return true;
    }

    /// <summary>
    /// Trims the date, then either inserts the frame under a fresh batch ID or overwrites the frame
    /// at that date while keeping its batch ID. BeforeSetKey resolves the parent first, and
    /// AfterSetKey then repairs the TransformBefore of the two neighbours. A null parent means no
    /// parent, so a frame whose ParentIndex named a parent is moved out of it. Returns the frame's
    /// final index.
    /// </summary>
    public int AddOrSet(ResourceKeyFrame keyFrame, string parent = null, bool transformIsLocal = false)
    {
        keyFrame.DateTime = Trim.TrimDate(keyFrame.DateTime);

        int index;
        var foundIndex = BinarySearchDate(keyFrame);
        if (foundIndex < 0)
        {
            // not found, binaryIndex is the bitwise compliment of the first key frame date greater than the key frame date, ie: ~index
            AddChange(keyFrame.BatchIndex = NextBatchId);

            index = ~foundIndex;
            // The neighbour for "*" is the frame just before the insertion point, or the first
            // frame when inserting at the front.
            var neighborIndex = index <= 0 ? 0 : index - 1;
            BeforeSetKey(ref keyFrame, ref parent, neighborIndex, transformIsLocal);
            _keyFrames.Insert(index, keyFrame);
        }
        else
        {
            // found
            var old = _keyFrames[foundIndex];
            AddChange(keyFrame.BatchIndex = old.BatchIndex);

            index = foundIndex;
            BeforeSetKey(ref keyFrame, ref parent, index, transformIsLocal);
            _keyFrames[index] = keyFrame;
            // Re-parenting through an overwrite can leave the old GUID unreferenced, so it is
            // dropped and the higher indices are shifted down.
            if (old.ParentIndex != keyFrame.ParentIndex)
                RemoveParentIfUnused(old.ParentIndex);
        }

        AfterSetKey(keyFrame, index);
        return index;
    }

    /// <summary>
    /// Replaces the frame at index as it is and keeps only the old batch ID. The date is not
    /// trimmed or checked against the neighbours, and no TransformBefore is recomputed, so the
    /// caller has to keep the list in date order and the neighbours consistent.
    /// </summary>
    public void SetRaw(int index, ResourceKeyFrame keyFrame)
    {
        var old = _keyFrames[index];
        AddChange(keyFrame.BatchIndex = old.BatchIndex);
        _keyFrames[index] = keyFrame;

        if (old.ParentIndex != keyFrame.ParentIndex)
            RemoveParentIfUnused(old.ParentIndex);
    }

    /// <summary>
    /// Settles the frame's parent before it is stored. When the parent actually changes and
    /// transformIsLocal is false, TransformAfter is converted from the old parent's space to the
    /// new one through Transformers.LocalToLocal, and TransformBefore is reset to match it.
    /// </summary>
    private void BeforeSetKey(ref ResourceKeyFrame keyFrame, ref string newParent, int neighborIndex, bool transformIsLocal)
    {
        if (newParent == ParentCopyNeighborDetails)
        {
            newParent = null;
            CopyNeighborDetails(neighborIndex, ref keyFrame, ref newParent);
        }
        else if (newParent == ParentDontModifyKeyFrame)
        {
            newParent = null;
            return;
        }

        // The old parent is read from the incoming frame's own ParentIndex, which refers to this
        // set's GUID list.
        var oldParentGuid = GetParentGuid(keyFrame.ParentIndex);
        if (oldParentGuid == newParent)
            return;
        AddChange(keyFrame.BatchIndex);

        // Parent GUIDs not yet in the list are appended, so this can grow _parentGuids.
        keyFrame.ParentIndex = AddIndexOfParentGuid(newParent);

        if (transformIsLocal) return;

        var oldParameters = NewTransformerParameters(oldParentGuid, keyFrame);
        var newParameters = NewTransformerParameters(newParent, keyFrame);
        keyFrame.TransformAfter = Transformers.LocalToLocal(oldParameters, newParameters);
        keyFrame.TransformBefore = keyFrame.TransformAfter;
    }

    /// <summary>
    /// Maintains the rule that a frame's TransformBefore is expressed in its predecessor's parent
    /// space. Interpolation goes from the previous frame's TransformAfter to this TransformBefore
    /// under the previous frame's parent.
    /// </summary>
    private void AfterSetKey(ResourceKeyFrame keyFrame, int index)
    {
        if (index > 0)
        {
            var prevKey = _keyFrames[index - 1];
            if (prevKey.ParentIndex != keyFrame.ParentIndex)
            {
                AddChange(keyFrame.BatchIndex);

                var prevParentGuid = GetParentGuid(prevKey.ParentIndex);
                var fromParameters = this.NewTransformerParameters(keyFrame);
                // The target uses the previous frame's progress, because that is the parent state
                // the interpolation into this frame is evaluated under.
                var toParameters = new ParametersWithGUID(prevParentGuid, keyFrame.TransformAfter, keyFrame.DateTime, prevKey.Progress);
                keyFrame.TransformBefore = Transformers.LocalToLocal(fromParameters, toParameters);
                _keyFrames[index] = keyFrame;
            }
        }

        // The next frame's TransformBefore is always rebuilt, because the new or changed frame is
        // now its predecessor.
        if (index + 1 < _keyFrames.Count)
        {
            var nextKey = _keyFrames[index + 1];
            AddChange(nextKey.BatchIndex);

            var keyParentGuid = GetParentGuid(keyFrame.ParentIndex);
            nextKey.TransformBefore = Transformers.LocalToLocal(this.NewTransformerParameters(nextKey), new ParametersWithGUID(keyParentGuid, nextKey.TransformAfter, nextKey.DateTime, keyFrame.Progress));
            _keyFrames[index + 1] = nextKey;
        }
    }

    /// <summary>
    /// Clamps the index into range and copies the neighbour's Interpolate flag and parent GUID into
    /// the outgoing arguments. An empty set leaves both untouched.
    /// </summary>
    private void CopyNeighborDetails(int index, ref ResourceKeyFrame keyFrame, ref string parent)
    {
        if (_keyFrames.Count == 0)
            return;

        if (index < 0)
            index = 0;
        else if (index >= _keyFrames.Count)
            index = _keyFrames.Count - 1;

        AddChange(keyFrame.BatchIndex);

        var neighbor = _keyFrames[index];
        keyFrame.Interpolate = neighbor.Interpolate;
        parent = GetParentGuid(neighbor.ParentIndex);
    }

    public static int Clamp(int value, int min, int max)
        => Math.Min(Math.Max(value, min), max);

    public static ITransformer.ParametersWithGUID NewTransformerParameters(string parentGUID, ResourceKeyFrame keyFrame)
        => new ITransformer.ParametersWithGUID(parentGUID, keyFrame.TransformAfter, keyFrame.DateTime, keyFrame.Progress);

    public ITransformer.ParametersWithGUID NewTransformerParameters(ResourceKeyFrame keyFrame)
        => NewTransformerParameters(GetParentGuid(keyFrame.ParentIndex), keyFrame);

    /// <summary>
    /// Tries every date and returns true if at least one frame was removed.
    /// </summary>
    public bool Remove(List<DateTime> dateTimes)
    {
        bool removed = false;
        foreach (var dateTime in dateTimes)
            removed |= Remove(dateTime);
        return removed;
    }

    public bool Remove(DateTime dateTime)
    {
        if (_keyFrames.Count <= 0)
            return false;
        var index = BinarySearchDate(dateTime);
        if (index < 0)
            return false;
        Remove(index);
        return true;
    }

    /// <summary>
    /// After the frame is taken out, the frame that moved into its slot and the frame before it are
    /// repaired, and the removed frame's parent is dropped if nothing references it any more.
    /// </summary>
    public void Remove(int index)
    {
        var removed = _keyFrames.RemoveAtGet(index);
        AddChange(removed.BatchIndex);

        AdjustNextTransformBefore(index, removed.ParentIndex);
        AdjustNeighborInterpolation(index, removed.Interpolate);
        RemoveParentIfUnused(removed.ParentIndex);
    }

    /// <summary>
    /// If the removed frame shared its predecessor's parent, the next frame's TransformBefore is
    /// already in the right space. Only a differing parent requires a conversion into the
    /// predecessor's parent space.
    /// </summary>
    private void AdjustNextTransformBefore(int removedIndex, int removedParentIndex)
    {
        if (removedIndex > 0 && removedIndex < _keyFrames.Count)
        {
            // We may have removed a parent or changed parent transition, fix the transform before of the next key frame.
            var prev = _keyFrames[removedIndex - 1];
            if (removedParentIndex != prev.ParentIndex)
            {
                var next = _keyFrames[removedIndex];
                AddChange(next.BatchIndex);

                var fromParameters = this.NewTransformerParameters(next);
                var toParameters = new ParametersWithGUID(GetParentGuid(prev.ParentIndex), next.TransformAfter, next.DateTime, prev.Progress);
                next.TransformBefore = Transformers.LocalToLocal(fromParameters, toParameters);
                _keyFrames[removedIndex] = next;
            }
        }
    }

    /// <summary>
    /// The predecessor's Interpolate flag would otherwise blend straight into the following frame,
    /// across the span the removed non-interpolating frame had been holding.
    /// </summary>
    private void AdjustNeighborInterpolation(int removedIndex, bool wasInterpolated)
    {
        if (removedIndex > 0 && removedIndex < _keyFrames.Count && !wasInterpolated)
        {
            // We may have removed a hold key, so disable interpolation on the previous.
            var secondPrev = _keyFrames[removedIndex - 1];
            AddChange(secondPrev.BatchIndex);

            secondPrev.Interpolate = false;
            _keyFrames[removedIndex - 1] = secondPrev;
        }
    }

    /// <summary>
    /// A zero span returns false at once, because moving a frame onto its own date would change
    /// nothing.
    /// </summary>
    public bool Move(List<DateTime> oldDateTimes, TimeSpan moveSpan)
    {
        if (moveSpan.Ticks == 0)
            return false;

        bool moved = false;
        foreach (var oldDateTime in oldDateTimes)
            moved |= Move(oldDateTime, oldDateTime + moveSpan);
        return moved;
    }

    private bool Move(DateTime oldDateTime, DateTime newDateTime)
    {
        var oldIndex = BinarySearchDate(oldDateTime);
        if (oldIndex < 0)
            return false;
        Move(oldIndex, newDateTime);
        return true;
    }

    /// <summary>
    /// Re-adds the frame through AddOrSet with "!", so its parent and transforms are kept while the
    /// date is trimmed and the neighbours at the new spot are repaired. If the new date already
    /// holds a frame, that frame is replaced and the moved frame takes over its batch ID.
    /// </summary>
    private void Move(int oldIndex, DateTime newDateTime)
    {
        var oldKeyFrameIndex = _keyFrames.RemoveAtGet(oldIndex);
        AddChange(oldKeyFrameIndex.BatchIndex);

        oldKeyFrameIndex.DateTime = newDateTime;
        var newIndex = this.AddOrSet(oldKeyFrameIndex, parent: ParentDontModifyKeyFrame);

        if (newIndex != oldIndex)
        {
            // An insertion in front of the old slot shifts everything after it by one. For
            // example, moving index 3 to index 1 leaves the frame that followed the old slot at
            // index 4.
            if (oldIndex > newIndex)
                oldIndex++;

            // The old neighbours are then repaired as if the frame had been removed from that
            // slot.
            AdjustNextTransformBefore(oldIndex, _keyFrames[newIndex].ParentIndex);
            AdjustNeighborInterpolation(oldIndex, oldKeyFrameIndex.Interpolate);
        }
    }

    /// <summary>
    /// Passes every date through InverseLerp on the old bounds and Lerp on the new bounds, then
    /// trims it. Every frame is reported as changed, and the call returns false for an empty set or
    /// unchanged bounds.
    /// </summary>
    public bool RenormalizeDates(DateTime oldMin, DateTime oldMax, DateTime newMin, DateTime newMax)
    {
        if (_keyFrames.Count == 0 || (oldMin == newMin && oldMax == newMax))
            return false;

        for (int i = 0; i < _keyFrames.Count; i++)
        {
            var keyFrame = _keyFrames[i];
            AddChange(keyFrame.BatchIndex);

            var unit = DateTimePeriod.InverseLerp(oldMin, oldMax, keyFrame.DateTime);
            keyFrame.DateTime = DateTimePeriod.Lerp(newMin, newMax, unit);
            Trim.TrimDate(ref keyFrame.DateTime);
            _keyFrames[i] = keyFrame;
        }

        return true;
    }

    /// <summary>
    /// The Interpolate flag of a frame governs the span from it to the next frame. A period
    /// therefore covers the frames from the one at or before its start up to, but not including,
    /// the one at or before its finish. For example, with frames at 1:00, 2:00 and 3:00, the period
    /// 1:30 to 3:10 sets the flags at 1:00 and 2:00.
    /// </summary>
    public bool SetInterpolate(bool interpolate, List<DateTimePeriod> interpolationPeriods)
    {
        if (_keyFrames.Count <= 0)
            return false;

        bool changed = false;
        for (int p = 0; p < interpolationPeriods.Count; p++)
        {
            var period = interpolationPeriods[p];
            // A period that starts before the first frame is skipped entirely, even if its finish
            // covers later frames.
            var startIndex = IndexAtOrBefore(period.StartDateTime);
            if (startIndex >= 0)
            {
                var finishIndex = IndexAtOrBefore(period.FinishDateTime);
                if (finishIndex >= 0)
                {
                    if (startIndex == finishIndex)
                    {
                        // single key frame in period
                        if (SetInterpolate(startIndex, interpolate))
                            changed = true;
                    }
                    else
                    {
                        for (int i = startIndex; i < finishIndex; i++)
                            if (SetInterpolate(i, interpolate))
                                changed = true;
                    }
                }
            }
        }

        return changed;
    }

    /// <summary>
    /// Reports the batch ID only when the flag actually changes, and returns whether it did.
    /// </summary>
    private bool SetInterpolate(int index, bool interpolate)
    {
        var keyFrame = _keyFrames[index];
        if (keyFrame.Interpolate == interpolate)
            return false;

        AddChange(keyFrame.BatchIndex);
        keyFrame.Interpolate = interpolate;
        _keyFrames[index] = keyFrame;
        return true;
    }

    /// <summary>
    /// Any out-of-range index, including -1, yields null, which callers treat as no parent.
    /// </summary>
    public string GetParentGuid(int parentIndex)
    {
        if (parentIndex < 0 || parentIndex >= _parentGuids.Count)
            return null;
        return _parentGuids[parentIndex];
    }

    public string GetParentGuidForKeyFrame(int keyFrameIndex) 
        => GetParentGuid(_keyFrames[keyFrameIndex].ParentIndex);

    /// <summary>
    /// Null or empty GUIDs map to -1. Known GUIDs return their existing position, and new ones are
    /// appended.
    /// </summary>
    private int AddIndexOfParentGuid(string guid)
    {
        if (string.IsNullOrEmpty(guid))
            return -1;

        var index = _parentGuids.IndexOf(guid);
        if (index < 0)
        {
            index = _parentGuids.Count;
            _parentGuids.Add(guid);
            return index;
        }

        return index;
    }

    /// <summary>
    /// Returns early if any frame still uses the index. Otherwise it removes the GUID and shifts
    /// every higher index down by one. For example, with parents A, B and C, removing B turns
    /// frames that pointed at 2 into frames that point at 1.
    /// </summary>
    private void RemoveParentIfUnused(int parentIndex)
    {
        if (parentIndex < 0 || parentIndex >= _parentGuids.Count)
            return;

        for (var keyFrameIndex = 0; keyFrameIndex < _keyFrames.Count; keyFrameIndex++)
            if (_keyFrames[keyFrameIndex].ParentIndex == parentIndex)
                return;

        _parentGuids.RemoveAt(parentIndex);

        for (var keyFrameIndex = 0; keyFrameIndex < _keyFrames.Count; keyFrameIndex++)
        {
            var keyFrame = _keyFrames[keyFrameIndex];
            if (keyFrame.ParentIndex > parentIndex)
            {
                AddChange(keyFrame.BatchIndex);

                keyFrame.ParentIndex--;
                _keyFrames[keyFrameIndex] = keyFrame;
            }
        }
    }

    /// <summary>
    /// Adds each frame's date to the caller's set. Dates already present are ignored by the
    /// HashSet.
    /// </summary>
    public void CollectDates(HashSet<DateTime> dateTimes)
    {
        for (int i = 0; i < _keyFrames.Count; i++)
            dateTimes.Add(_keyFrames[i].DateTime);
    }

    /// <summary>
    /// interpolations has to be at least as long as dateTimes. Entries are only ever set to true,
    /// so calling this on several sets ORs their flags together.
    /// </summary>
    public void CollectInterpolations(List<DateTime> dateTimes, List<bool> interpolations)
    {
        for (int i = 0; i < dateTimes.Count; i++)
        {
            var dateTime = dateTimes[i];
            var index = BinarySearchDate(dateTime);
            if (index >= 0 && _keyFrames[index].Interpolate)
                interpolations[i] = true;
        }
    }

    /// <summary>
    /// Finds the frame at or before the date. A non-interpolating frame, the last frame, or an
    /// exact date match is returned held with t = 0. Otherwise it blends toward the next frame.
    /// With worldSpace, it then resolves the parent's transformer to fill InterpolatedTransform.
    /// </summary>
    public bool TryGetInterpolatedKeyFrame(DateTime dateTime, out InterpolatedKeyFrame interpolated, bool worldSpace = true)
    {
        var beforeIndex = IndexAtOrBefore(dateTime);
        if (beforeIndex < 0)
        {
            interpolated = default;
            return false;
        }

        var before = _keyFrames[beforeIndex];
        if (!before.Interpolate || beforeIndex >= _keyFrames.Count - 1 || before.DateTime == dateTime)
        {
            interpolated.keyFrame = before;
            interpolated.beforeKeys = before.AnimationKeys;
            interpolated.afterKeys = before.AnimationKeys;
            interpolated.t = 0;
        }
        else
        {
            var after = _keyFrames[beforeIndex + 1];

            interpolated.t = DateTimePeriod.InverseLerp(before.DateTime, after.DateTime, dateTime);
            // Progress is blended only within a single parent. Across a parent change it holds the
            // earlier frame's value.
            var progress = before.ParentIndex == after.ParentIndex 
                ? Interpolation.Interpolate((float)interpolated.t, before.Progress, after.Progress) 
                : before.Progress;

            interpolated.beforeKeys = before.AnimationKeys;
            interpolated.afterKeys = after.AnimationKeys;

            interpolated.keyFrame = new ResourceKeyFrame(
                dateTime: dateTime,
                interpolate: true,
                transform: Interpolation.Interpolate(before.TransformAfter, after.TransformBefore, interpolated.t),
                animationKeys: AnimationStateInterpolator.Interpolate(interpolated.beforeKeys, interpolated.afterKeys, interpolated.t),
                parentIndex: before.ParentIndex,
                progress: progress);
        }

        if (!worldSpace)
            return true;

        // A frame without a parent returns as it is. A parent whose transformer cannot be found
        // causes a fall back to earlier frames, one at a time, until one resolves, and reaching
        // the first frame without success returns false.
        while (true)
        {
            var parentGuid = GetParentGuid(interpolated.keyFrame.ParentIndex);
            if (string.IsNullOrEmpty(parentGuid))
                return true;

            if (Transformers.TryGet(parentGuid, out var transformer))
            {
                interpolated.keyFrame.InterpolatedTransform = transformer.LocalToWorld(new ITransformer.Parameters(interpolated.keyFrame.TransformAfter, dateTime, interpolated.keyFrame.Progress));
                return true;
            }

            if (beforeIndex <= 0)
            {
                interpolated = default;
                return false;
            }

            // The earlier frame's transform is held, but the animation keys already computed for
            // the requested date are kept, and the blend is reported as none (t = 0).
            var keys = interpolated.keyFrame.AnimationKeys;
            --beforeIndex;
            interpolated.keyFrame = _keyFrames[beforeIndex];
            interpolated.keyFrame.AnimationKeys = keys;
            interpolated.beforeKeys = keys;
            interpolated.afterKeys = keys;
            interpolated.t = 0;
        }
    }

    /// <summary>
    /// Builds a multi-line dump of every frame and parent GUID for log messages. Where a
    /// transformer can be resolved, its text is appended.
    /// </summary>
    public string DeepToString()
    {
        var sb = new StringBuilder();
        sb.Append("KeyFrameSet[").Append(_keyFrames.Count).Append(']');
        for (int i = 0; i < _keyFrames.Count; i++)
        {
            var keyFrame = _keyFrames[i];
            sb.AppendLine().Append("- [").Append(i).Append("] ").Append(keyFrame);
        }
        sb.AppendLine().Append("- Parent GUIDs [").Append(_parentGuids.Count).Append(']');
        for (int i = 0; i < _parentGuids.Count; i++)
        {
            var guid = _parentGuids[i];
            sb.AppendLine().Append("- [").Append(i).Append("] ").Append(guid);
            if (Transformers.Instance != null && Transformers.Instance.TryGet(guid, out var transformer))
                sb.Append(" (").Append(transformer).Append(')');
        }

        return sb.ToString();
    }

    /// <summary>
    /// Calls to this method are removed at compile time unless UNITY_ASSERTIONS is defined. It only
    /// logs warnings: for dates out of order and for invalid transforms on frames that have no
    /// parent.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
    public void Validate()
    {
        var dateTime = DateTime.MinValue;
        for (int i = 0; i < _keyFrames.Count; i++)
        {
            var keyFrame = _keyFrames[i];
            if (dateTime > keyFrame.DateTime)
                Log.Warning($"Key Frames out of order at {i} in {DeepToString()}");
            dateTime = keyFrame.DateTime;

            if (keyFrame.ParentIndex < 0)
            {
                if (!keyFrame.TransformAfter.IsValid)
                    Log.Warning($"Invalid Key Frame After Transform at {i} in {DeepToString()}");

                var neighborIndex = i + 1;
                if (neighborIndex < _keyFrames.Count)
                {
                    var neighbor = _keyFrames[neighborIndex];
                    if (!neighbor.TransformAfter.IsValid)
                        Log.Warning($"Invalid Key Frame Before Transform at {neighborIndex} in {DeepToString()}");
                }
            }
        }

    }


    /// <summary>
    /// A columnar form of a set, with one list entry per frame for each scalar field and flattened
    /// runs for animations and transforms. The lists stay null for an empty set.
    /// </summary>
    public class Data
    {
        [JsonIgnore]
        private List<ResourceKeyFrame> _keyFrames;

        /// <summary>
        /// Built once from the columns on first access and cached. Column edits made after that are
        /// not reflected.
        /// </summary>
        [JsonIgnore]
        public List<ResourceKeyFrame> KeyFrames
            => _keyFrames ?? (_keyFrames = GetKeyFrames());

        public DateTimeTrim Trim;
        public int KeyFrameCount;
        /// <summary>
        /// A single kind is stored, taken from the first frame, and every rebuilt date gets it.
        /// </summary>
        public DateTimeKind DateTimeKind;
        public List<string> ParentGuids;
        public List<string> AnimationNames;
        public List<int> BatchIds;
        public List<bool> Interpolates;
        public List<int> ParentIndices;
        public List<long> DateTimeTicks;
        public List<float> Progresses;
        public List<int> AnimationCounts;
        /// <summary>
        /// Positions in AnimationNames. Together with AnimationValues and AnimationCounts, these
        /// lists hold each frame's dictionary as a consecutive run.
        /// </summary>
        public List<int> AnimationNameIndices;
        public List<float> AnimationValues;
        /// <summary>
        /// Each transform takes six consecutive doubles, matching the i * 6 offsets read back in
        /// GetKeyFrames.
        /// </summary>
        public List<double> TransformAfters;
        public List<double> TransformBefores;

        /// <summary>
        /// Both factories return null for a null set, which GetChangeBatches relies on when no
        /// comparison set is given.
        /// </summary>
        public static Data From(KeyFrameSet set) 
            => set == null ? null : new Data(set);
        public static Data FromBatch(KeyFrameSet set, int batchIdStart, int batchSize)
            => set == null ? null : new Data(set, batchIdStart, batchSize);

        public Data() { }

        private Data(KeyFrameSet keyFrameSet)
        {
            Trim = keyFrameSet.Trim;

            KeyFrameCount = keyFrameSet.Count;
            if (KeyFrameCount <= 0)
                return;
            // An empty set returns before this point, leaving every list null and KeyFrameCount at
            // zero. GetKeyFrames then builds an empty list without reading any column.
            DateTimeKind = keyFrameSet[0].DateTime.Kind;

            ParentGuids = new List<string>(keyFrameSet.ParentGuids);
            AnimationNames = new List<string>();

            BatchIds = new List<int>(KeyFrameCount);
            Interpolates = new List<bool>(KeyFrameCount);
            ParentIndices = new List<int>(KeyFrameCount);
            DateTimeTicks = new List<long>(KeyFrameCount);
            Progresses = new List<float>(KeyFrameCount);
            AnimationCounts = new List<int>(KeyFrameCount);
            AnimationNameIndices = new List<int>(KeyFrameCount);
            AnimationValues = new List<float>(KeyFrameCount);
            TransformAfters = new List<double>(KeyFrameCount * 6);
            TransformBefores = new List<double>(KeyFrameCount * 6);

            for (int i = 0; i < KeyFrameCount; i++)
            {
                var keyFrame = keyFrameSet[i];
                BatchIds.Add(keyFrame.BatchIndex);
                Interpolates.Add(keyFrame.Interpolate);
                ParentIndices.Add(keyFrame.ParentIndex);
                DateTimeTicks.Add(keyFrame.DateTime.Ticks);
                Progresses.Add(keyFrame.Progress);

                AddAnimations(keyFrame);

                TransformAfters.AddRange(keyFrame.TransformAfter.ToArray());
                TransformBefores.AddRange(keyFrame.TransformBefore.ToArray());
            }
        }

        /// <summary>
        /// Exports only the frames whose batch ID falls in the range [batchIdStart, batchIdStart +
        /// batchSize), in their list order, together with the full parent list so their parent
        /// indices remain meaningful.
        /// </summary>
        private Data(KeyFrameSet keyFrameSet, int batchIdStart, int batchSize)
        {
            Trim = keyFrameSet.Trim;

            KeyFrameCount = keyFrameSet.Count;
            if (KeyFrameCount <= 0)
                return;
            DateTimeKind = keyFrameSet[0].DateTime.Kind;

            ParentGuids = new List<string>(keyFrameSet.ParentGuids);
            AnimationNames = new List<string>();

            BatchIds = new List<int>(batchSize);
            Interpolates = new List<bool>(batchSize);
            ParentIndices = new List<int>(batchSize);
            DateTimeTicks = new List<long>(batchSize);
            Progresses = new List<float>(batchSize);
            AnimationCounts = new List<int>(batchSize);
            AnimationNameIndices = new List<int>(batchSize);
            AnimationValues = new List<float>(batchSize);
            TransformAfters = new List<double>(batchSize * 6);
            TransformBefores = new List<double>(batchSize * 6);

            var batchCount = batchIdStart + batchSize;
            // KeyFrameCount temporarily holds the size of the whole set so that the loop scans
            // every frame.
            for (int i = 0; i < KeyFrameCount; i++)
            {
                var keyFrame = keyFrameSet[i];
                var batchIndex = keyFrame.BatchIndex;
                if (batchIndex < batchIdStart || batchIndex >= batchCount)
                    continue;

                BatchIds.Add(batchIndex);
                Interpolates.Add(keyFrame.Interpolate);
                ParentIndices.Add(keyFrame.ParentIndex);
                DateTimeTicks.Add(keyFrame.DateTime.Ticks);
                Progresses.Add(keyFrame.Progress);

                AddAnimations(keyFrame);

                TransformAfters.AddRange(keyFrame.TransformAfter.ToArray());
                TransformBefores.AddRange(keyFrame.TransformBefore.ToArray());
            }
            // It is then reset to the number of frames that were actually exported, which can be
            // zero.
            KeyFrameCount = BatchIds.Count;
        }

        /// <summary>
        /// Appends one count per frame, zero for a null or empty dictionary, followed by the
        /// frame's name indices and values. The name index returned by AddIfNewGetIndex is what
        /// GetAnimationKeys uses later to look the name up.
        /// </summary>
        private void AddAnimations(ResourceKeyFrame keyframe)
        {
            var animations = keyframe.AnimationKeys;
            if (!animations.IsNullOrEmpty())
            {
                var count = animations.Count;
                AnimationCounts.Add(count);
                foreach (var animation in animations)
                {
                    var index = AnimationNames.AddIfNewGetIndex(animation.Key);
                    AnimationNameIndices.Add(index);
                    AnimationValues.Add(animation.Value);
                }
            }
            else
                AnimationCounts.Add(0);
        }

        /// <summary>
        /// The running offset into the animation runs is carried from frame to frame, because each
        /// frame's entries start where the previous frame's entries ended.
        /// </summary>
        private List<ResourceKeyFrame> GetKeyFrames()
        {
            var animationIndex = 0;
            var keyFrames = new List<ResourceKeyFrame>(KeyFrameCount);
            for (var i = 0; i < KeyFrameCount; i++)
            {
                animationIndex = GetAnimationKeys(i, animationIndex, out var animationKeys);
                keyFrames.Add(new ResourceKeyFrame(
                    dateTime: new DateTime(DateTimeTicks[i], DateTimeKind),
                    interpolate: Interpolates[i],
                    transformAfter: VbTransform.FromArray(TransformAfters, i * 6),
                    transformBefore: VbTransform.FromArray(TransformBefores, i * 6),
                    progress: Progresses[i],
                    animationKeys: animationKeys,
                    parentIndex: ParentIndices[i],
                    batchIndex: BatchIds[i]
                ));
            }
            return keyFrames;
        }

        /// <summary>
        /// Reads count entries starting at animationIndex and returns the offset just past them.
        /// For example, counts of 2, 0 and 1 give the first frame entries 0 and 1, the second frame
        /// a null dictionary, and the third frame entry 2.
        /// </summary>
        protected int GetAnimationKeys(int keyframeIndex, int animationIndex, out Dictionary<string, float> animationKeys)
        {
            var count = AnimationCounts[keyframeIndex];
            if (count == 0)
            {
                animationKeys = null;
                return animationIndex;
            }

            animationKeys = new Dictionary<string, float>();
            var end = animationIndex + count;
            for (int i = animationIndex; i < end; i++)
                animationKeys.Add(AnimationNames[AnimationNameIndices[i]], AnimationValues[i]);

            return end;
        }
    }


}
