/*
 * Builds one label and bar pair for each filtered stream object and publishes them in a shared
 * dictionary keyed by object, which the views read. The nested Controller listens for changes to
 * the filtered objects, the selection and the visible time bounds, and sends each change through
 * DelayCall to RefreshItems. That method updates a private dictionary and copies it into the
 * shared collection. Clicking a label or a bar replaces the selection with that one object, and
 * the change to the selection starts another refresh that updates the selected flags.
 */
using System;
using System.Collections.Generic;

public class StreamTimelineItem : TimelineItem<StreamTimelineLabel, StreamTimelineBar>
{
    public StreamTimelineItem(StreamTimelineLabel label, StreamTimelineBar bar) : base(label, bar)
    {
        
    }
}
    
public class StreamTimelineBar
{
    public Action OnClicked;
    public Action OnDoubleClicked;
    
    public Action<UnityEngine.RectTransform, bool> OnShowPopup;

    public bool IsSelected;
    /// <summary>
    /// Set by GetArea from the object's event period relative to the current view bounds. It stays
    /// default when the object has no event period.
    /// </summary>
    public Range<double> Area;

    /// <summary>
    /// Builds a new constant colour on each read, and it is the same for every bar.
    /// </summary>
    public UnityEngine.Color Color => new UnityEngine.Color(1f, 0.7195541f, 0.4858491f);
}

public class StreamTimelineLabel
{
    public Action OnClicked;
    public Action OnDoubleClicked;
    public StreamObject Object;
    public bool IsSelected;
    public string LabelName;
}

public class StreamTimelineItems : EventfulDictionary<StreamObject, StreamTimelineItem>, IStreamTimelineItems
{
    public class Controller : IDisposable
    {
        /// <summary>
        /// This working copy persists across refreshes, so existing items and their click closures
        /// are reused rather than rebuilt.
        /// </summary>
        private readonly Dictionary<StreamObject,StreamTimelineItem> Items = new Dictionary<StreamObject, StreamTimelineItem>();

        public readonly IStreamTimeline StreamTimeline;
        public readonly ISensGridModels SensGridModels;
        public readonly IStreamedObjectSelection StreamedObjectSelection;
        public readonly StreamTimelineItems StreamTimelineItems;
        public readonly ITimeSpanView TimeSpanView;

        public Controller(IStreamTimeline streamTimeline, ISensGridModels sensGridModels,
            IStreamedObjectSelection streamedObjectSelection, StreamTimelineItems streamTimelineItems, ITimeSpanView timeSpanView)
        {
            StreamTimeline = streamTimeline;
            SensGridModels = sensGridModels;
            StreamedObjectSelection = streamedObjectSelection;
            StreamTimelineItems = streamTimelineItems;
            TimeSpanView = timeSpanView;

            // Dispose removes these three subscriptions, so any handler added here needs a
            // matching removal there.
            SensGridModels.FilteredObjects.OnCollectionModified += DelayedRefreshItems;
            StreamedObjectSelection.OnCollectionModified += DelayedRefreshItems;
            TimeSpanView.ViewBounds.OnValueChanged += DelayedRefreshItems;

            // Queues a first refresh so items exist before any change event arrives.
            DelayedRefreshItems();
        }

        public void Dispose()
        {
            SensGridModels.FilteredObjects.OnCollectionModified -= DelayedRefreshItems;
            StreamedObjectSelection.OnCollectionModified -= DelayedRefreshItems;
            TimeSpanView.ViewBounds.OnValueChanged -= DelayedRefreshItems;
        }

        private void DelayedRefreshItems()
        {
            DelayCall.AddUnique(RefreshItems);
        }

        /// <summary>
        /// Starts by treating every existing key as a removal candidate. It removes each filtered
        /// object from the candidates, creates an item the first time an object is seen, refreshes
        /// every kept item, and then deletes whatever candidates are left. Example: with items {A,
        /// B} and filtered {B, C}, B is struck out, C is created, and A is removed, leaving {B, C}.
        /// </summary>
        private void RefreshItems()
        {
            var removedItems = ObjectPool.AcquireSet<StreamObject>();

            foreach (var activeObject in Items.Keys)
            {
                removedItems.Add(activeObject);
            }

            foreach (var activeObject in SensGridModels.FilteredObjects)
            {
                removedItems.Remove(activeObject);

                if (!Items.TryGetValue(activeObject, out var item))
                {
                    Items.Add(activeObject, item = CreateItem(activeObject));
                }

                RefreshItem(item, activeObject);
            }

            foreach (var removedItem in removedItems)
            {
                Items.Remove(removedItem);
            }
            // The pooled set goes back to the pool here and must not be used after this.
            ObjectPool.Release(removedItems);

            // RefreshItem edits existing items in place. When SetContents returns false, the
            // collection event is raised directly so listeners still see those edits.
            if (!StreamTimelineItems.SetContents(Items, false))
            {
                StreamTimelineItems.InvokeCollectionModified();
            }
        }

        /// <summary>
        /// Both closures capture this object, so a click on either the label or the bar makes it
        /// the only selected object.
        /// </summary>
        private StreamTimelineItem CreateItem(StreamObject activeObject)
        {
            var label = new StreamTimelineLabel
            {
                Object = activeObject,
                OnClicked = () =>
                {
                    StreamedObjectSelection.SetContents(activeObject);
                },
            };
            
            var bar = new StreamTimelineBar
            {
                OnClicked = () =>
                {
                    StreamedObjectSelection.SetContents(activeObject);
                },
            };

            return new StreamTimelineItem(label, bar);
        }
        
        private void RefreshItem(StreamTimelineItem item, StreamObject activeObject)
        {
            item.Label.LabelName = activeObject.DisplayName;
            item.Label.IsSelected = StreamedObjectSelection.Contains(activeObject);
            // The bar's selected state copies the label's, so the two always render alike.
            item.Bar.IsSelected = item.Label.IsSelected;
            item.Bar.Area = GetArea(activeObject);
        }

        private Range<double> GetArea(StreamObject activeObject)
        {
            var eventPeriod = activeObject.EventPeriod;
            
            // A default event period gives a default area instead of mapping an empty period into
            // the view.
            return eventPeriod != default
                ? TimeSpanView.ViewBounds.Value.InverseLerp(eventPeriod)
                : default;
        }
    }
}
