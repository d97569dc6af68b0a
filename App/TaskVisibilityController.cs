/*
 * Drives per-instance visibility of linked BIM models from the project timeline's current date.
 * The constructor waits for all project objects to load, then subscribes to programme, timeline,
 * object and settings events. Most changes lead to UpdateLists, which rebuilds
 * ModelLinkedInstances and ProjectObjectTaskLinks and then runs ApplyModelVisibility. That method
 * sorts linked tasks into active, complete and unstarted, and lets them claim instance ids in that
 * order, so each instance is claimed at most once. It then shows, hides or dithers instances at
 * MaskPriority and caches the merged active claims in _currentClaims, which RefreshClaims hands to
 * BimCvsSettingsLibrary on every date move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using UnityEngine;

public class TaskVisibilityController : ITaskVisibilityController {

	/// <summary>
	/// Raised at the end of every UpdateLists, after visibility has been reapplied; the empty
	/// delegate lets it be invoked with no subscribers.
	/// </summary>
	public event Action AfterUpdateLists = delegate { };

	/// <summary>
	/// Records that a set of instances of one project object is assigned to one task in one state
	/// through one link behaviour.
	/// </summary>
	private class TaskLinkClaim {
		public readonly string Key;

		public VALVIDEX.Controller.ProgrammeTask Task { get; }
		public TaskState State { get; }
		public TaskIfcBehaviourType BehaviourType { get; }
		public IProjectObjectCommon ProjectObject { get; }
		public HashSet<int> InstanceIds { get; }

		public TaskLinkClaim ( VALVIDEX.Controller.ProgrammeTask task, TaskState state, TaskIfcBehaviourType behaviourType, IProjectObjectCommon projectObject, HashSet<int> instanceIds ) {
			Task = task;
			State = state;
			BehaviourType = behaviourType;
			ProjectObject = projectObject;
			InstanceIds = instanceIds;
			// The key pairs the task with the object, so FlattenClaims can merge claims that
			// differ only by link type; task "T1" on object GUID "G" gives "T1_G".
			Key = ( $"{task.UniqueId}_{projectObject.Data.GUID}" );
		}
	}

	private enum TaskState { Unstarted, Active, Complete };

	/// <summary>
	/// RefreshClaims and ApplyModelVisibility treat the default DateTime as no date set and do
	/// nothing.
	/// </summary>
	private DateTime CurrentDate => ( DateTime )ProjectTimeline.CurrentDateTime;
	/// <summary>
	/// True only while task visibility is not disabled and the timeline controls visibility; masks
	/// are only placed while this holds.
	/// </summary>
	private bool ApplyVisibility => !TaskVisibility.Disable && ProjectTimeline.ControlsVisibility.Value;



	/// <summary>
	/// Layer passed to every ModelLinker show, hide and dither call in this class, and the one
	/// UnHideModels clears.
	/// </summary>
	public const int MaskPriority = 2000;

	// Settings library systems/data
	public readonly ITaskVisibility TaskVisibility;
	public readonly IProgrammeController ProgrammeController;
	public readonly IProgrammeDataEventController ProgrammeDataEventController;
	public readonly IProjectObjectController ProjectObjectController;
	public readonly IProjectObjectManager ProjectObjectManager;
	public readonly IProjectTimeline ProjectTimeline;
	public readonly IProjectObjectTaskLinks ProjectObjectTaskLinks;

	// Bim Cvs Systems/data
	public readonly IBimLinkVisualisations BimLinkVisualisations;
	public readonly IBimCvsSettingsLibrary BimCvsSettingsLibrary;
	public readonly IBimCvsPrefs BimCvsPrefs;

	public readonly ILinkedTasks LinkedTasks;
	/// <summary>
	/// Active claims after FlattenClaims, replaced on each ApplyModelVisibility and cleared when
	/// the programme is removed.
	/// </summary>
	private List<TaskLinkClaim> _currentClaims = new List<TaskLinkClaim> ();
	/// <summary>
	/// Lower numbers claim instances first, so manual links beat search-set links, which beat IFC
	/// links; GetBimLinkPriority gives unknown types Count + 1 = 4, sorting them last.
	/// </summary>
	private static readonly Dictionary<Type , int> BimLinkPriorityCache = new Dictionary<Type , int> { { typeof ( TaskManualBimLinks ), 1 }, { typeof ( TaskSearchSetBimLinks ), 2 }, { typeof ( TaskIfcBimLinks ), 3 } };

	public TaskVisibilityController ( ITaskVisibility taskVisibility , IProgrammeController programmeController , IProgrammeDataEventController programmeDataEventController , IProjectObjectController projectObjectController , IProjectObjectManager projectObjectManager , IProjectTimeline projectTimeline , IProjectObjectTaskLinks projectObjectTaskLinks , IBimLinkVisualisations bimLinkVisualisations , IBimCvsSettingsLibrary bimCvsSettingsLibrary , IBimCvsPrefs bimCvsPrefs , ILinkedTasks linkedTasks ) {
		TaskVisibility = taskVisibility;
		ProgrammeController = programmeController;
		ProgrammeDataEventController = programmeDataEventController;
		ProjectObjectController = projectObjectController;
		ProjectObjectManager = projectObjectManager;
		ProjectTimeline = projectTimeline;
		ProjectObjectTaskLinks = projectObjectTaskLinks;
		BimLinkVisualisations = bimLinkVisualisations;
		BimCvsSettingsLibrary = bimCvsSettingsLibrary;
		BimCvsPrefs = bimCvsPrefs;
		LinkedTasks = linkedTasks;

		// All other subscriptions are deferred to OnAllProjectObjectsLoaded, which ignores calls
		// made while loading is incomplete.
		ProjectObjectController.AllProjectObjectsLoaded.InvokeAndRegisterOnValueChanged( OnAllProjectObjectsLoaded );
		
	}

	/// <summary>
	/// Mirrors the subscriptions made in OnAllProjectObjectsLoaded plus the loaded-flag handler
	/// registered by the constructor.
	/// </summary>
	public void Dispose () {
		ProgrammeController.OnActivityRemoved -= OnProgrammeTaskRemoved;
		ProgrammeDataEventController.OnProgrammeRemoved -= OnProgrammeRemoved;
		ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks -= OnProgrammeTaskChanged;
		ProgrammeDataEventController.OnTaskAssignManualBimLinks -= OnProgrammeTaskChanged;
		ProgrammeDataEventController.OnProgrammeTaskEdited -= OnProgrammeTaskChanged;
		ProjectObjectController.OnProjectObjectLoaded -= OnObjectLoaded;
		ProjectObjectController.OnProjectObjectRemoved -= OnObjectRemoved;
		ProjectTimeline.CurrentDateTime.OnValueChangedFromTo -= HandleCurrentTimeChangedFromTo;
		TaskVisibility.Disable.OnValueChanged -= OnApplyVisibilityChanged;
		ProjectTimeline.ControlsVisibility.OnValueChanged -= OnApplyVisibilityChanged;
		BimCvsPrefs.EnableVisualisation.OnValueChanged -= OnApplyVisibilityChanged;
		ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged -= OnAllProjectObjectsLoaded;
		BimLinkVisualisations.OnValueChanged -= OnBimLinkVisualisationsChanged;
		LinkedTasks.OnCollectionModified -= DelayedUpdateLists;
	}


	private void OnAllProjectObjectsLoaded () {
		if ( !ProjectObjectController.AllProjectObjectsLoaded.Value ) return;
		// Unsubscribing here attaches the handlers below once, even if the loaded flag changes
		// again later.
		ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged -= OnAllProjectObjectsLoaded;

		ProgrammeController.OnActivityRemoved += OnProgrammeTaskRemoved;
		ProgrammeDataEventController.OnProgrammeRemoved += OnProgrammeRemoved;
		ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks += OnProgrammeTaskChanged;
		ProgrammeDataEventController.OnTaskAssignManualBimLinks += OnProgrammeTaskChanged;
		ProgrammeDataEventController.OnProgrammeTaskEdited += OnProgrammeTaskChanged;

		ProjectTimeline.CurrentDateTime.OnValueChangedFromTo += HandleCurrentTimeChangedFromTo;
		TaskVisibility.Disable.OnValueChanged += OnApplyVisibilityChanged;
		ProjectTimeline.ControlsVisibility.OnValueChanged += OnApplyVisibilityChanged;
		BimCvsPrefs.EnableVisualisation.OnValueChanged += OnApplyVisibilityChanged;
		ProjectObjectController.OnProjectObjectLoaded += OnObjectLoaded;
		ProjectObjectController.OnProjectObjectRemoved += OnObjectRemoved;
		BimLinkVisualisations.OnValueChanged += OnBimLinkVisualisationsChanged;
		LinkedTasks.OnCollectionModified += DelayedUpdateLists;


		// Builds the initial lists and visibility straight away, since no event has fired yet.
		UpdateLists();
	}

	/// <summary>
	/// Drops cached claims and model links; ProjectObjectTaskLinks is left for the next UpdateLists
	/// to clear.
	/// </summary>
	private void OnProgrammeRemoved ( Programme programme , bool _ ) {
		_currentClaims.Clear();
		ClearModels();
	}
	
	private void ClearModels () {
		// Masks are placed only while ApplyVisibility holds, so unhiding is needed only then; the
		// instance sets are emptied either way.
		if ( ApplyVisibility ) UnHideModels();
		TaskVisibility.ModelLinkedInstances.Clear();
	}

	private void OnApplyVisibilityChanged () {
		if ( ApplyVisibility ) {
			ApplyModelVisibility();
			return;
		}

		UnHideModels();
	}

	/// <summary>
	/// Walks every project object, not only BIM instances, removing hide and dither masks at
	/// MaskPriority and dropping the object from the colour settings library.
	/// </summary>
	private void UnHideModels () {
		foreach ( IProjectObject io in ProjectObjectManager.ProjectObjects ) {
			io.ModelLinker.UnHide(MaskPriority);
			io.ModelLinker.UnDither(MaskPriority);
			BimCvsSettingsLibrary.TryRemoveBim(io);
		}
	}

	/// <summary>
	/// A full rebuild runs only when a linked task may have changed state; either way the cached
	/// active claims are refreshed with regatherLinks false.
	/// </summary>
	private void HandleCurrentTimeChangedFromTo ( DateTime from , DateTime to ) {
		if ( DetectAnyLinkedTaskStatusChange( from , to ) ) {
			UpdateLists();
		}

		RefreshClaims( false );
	}

	/// <summary>
	/// This tests whether the timeline move crossed any linked task's start or finish, which would
	/// change its state. For starts the interval is open at the low end and closed at the high end;
	/// for finishes it is closed at the low end and open at the high end. For a move
	/// from 1 May to 3 May, a task starting on 3 May counts and one starting on 1 May does not.
	/// </summary>
	private bool DetectAnyLinkedTaskStatusChange ( DateTime from , DateTime to ) {
		// Swapping the ends lets a backward move through time be detected the same way as a
		// forward one.
		if ( to < from ) {
			( from , to ) = ( to , from );
		}

		foreach ( ProgrammeTask linkedTask in LinkedTasks ) {
			bool startedWithinInterval = linkedTask.StartDateTime > from && linkedTask.StartDateTime <= to;
			bool finishedWithinInterval = linkedTask.FinishDateTime >= from && linkedTask.FinishDateTime < to;

			if ( startedWithinInterval || finishedWithinInterval ) {
				return true;
			}
		}

		return false;
	}

	private void RefreshClaims ( bool regatherLinks ) {
		// Nothing is applied without a current date or while visibility control is off.
		if ( CurrentDate == default || !ApplyVisibility ) return;

		ApplyCVSClaims( _currentClaims , regatherLinks );
		// Claims are marked first so the library applies colours for the current date against the
		// up-to-date task set.
		BimCvsSettingsLibrary.Apply( CurrentDate );
	}

	private void ApplyModelVisibility () {
		if ( CurrentDate == default || !ApplyVisibility ) return;

		GetSortedTasks( LinkedTasks , out List<VALVIDEX.Controller.ProgrammeTask> completeTasks , out List<VALVIDEX.Controller.ProgrammeTask> activeTasks , out List<VALVIDEX.Controller.ProgrammeTask> unstartedTasks );
		// Pool of every instance index of every BIM instance; each claim removes its ids from
		// here, so an instance ends up in at most one claim.
		Dictionary<IProjectObjectCommon, HashSet<int>> allLinks = GetAllLinks();

		List<TaskLinkClaim> completeModelClaims = new List<TaskLinkClaim>();
		List<TaskLinkClaim> activeModelClaims = new List<TaskLinkClaim>();

		// ACTIVE MODELS
		// First we'll build active models which are prioritised. Remember that the total set of links are also stored against each link.
		// If not claimed here, they'll be shown in Complete or Unstarted in their respective checks.
		ClaimLinksForTasks( activeTasks , TaskState.Active , allLinks , activeModelClaims );
		ClaimLinksForTasks( completeTasks , TaskState.Complete , allLinks , completeModelClaims ); // stuff whatever is left in complete models
		ClaimLinksForTasks( unstartedTasks , TaskState.Unstarted , allLinks , completeModelClaims ); // stuff whatever is left in unstarted models

		// Active claims join the same list so ApplyClaimsVisibility sees all states at once; order
		// no longer matters since instances are grouped into sets.
		completeModelClaims.AddRange(activeModelClaims);
		
		ApplyClaimsVisibility(completeModelClaims);

		// and cache the active claims for the colour visualisation.
		_currentClaims = FlattenClaims(activeModelClaims);

		// regatherLinks true, as the claims were just rebuilt.
		RefreshClaims(true);
	}

	/// <summary>
	/// Lists every instance index of each BIM instance, so a model with InstanceCount 3 maps to {0,
	/// 1, 2}.
	/// </summary>
	private Dictionary<IProjectObjectCommon, HashSet<int>> GetAllLinks () {

		Dictionary<IProjectObjectCommon, HashSet<int>> allLinks = new Dictionary<IProjectObjectCommon , HashSet<int>>();
		foreach ( IProjectObject module in ProjectObjectManager.BimInstances ) {
			int instanceCount = module.ModelLinker.InstanceCount;
			var instanceIndices = new HashSet<int>();

			for (int i = 0 ; i < instanceCount ; i++ ) {
				instanceIndices.Add( i );
			}

			allLinks[module] = instanceIndices;
		}

		return allLinks;
	}

	/// <summary>
	/// Splits tasks by the current date and orders each group by who claims first. With the date at
	/// 10 May, a task finishing 9 May is complete, one running 10 to 12 May is active, one starting
	/// 11 May is unstarted.
	/// </summary>
	private void GetSortedTasks(IReadOnlyEventfulList<ProgrammeTask> tasks, out List<ProgrammeTask> completeTasks, out List<ProgrammeTask> activeTasks, out List<ProgrammeTask> unstartedTasks ) {
		completeTasks = new List<ProgrammeTask>();
		activeTasks = new List<ProgrammeTask>();
		unstartedTasks = new List<ProgrammeTask>();
		
		// back sort prep
		Dictionary<ProgrammeTask, int> taskIndexLookup = new Dictionary<ProgrammeTask , int>( tasks.Count );
		
		// Original list positions break date ties so claims come out the same on every run; a task
		// listed twice keeps its last position.
		for (int i = 0 ; i < tasks.Count ; i++ ) {
			taskIndexLookup[tasks[i]] = i;
		}
		
		foreach ( ProgrammeTask pt in tasks ) {
			if ( pt.FinishDateTime < CurrentDate ) {
				completeTasks.Add( pt );
			} else if ( pt.StartDateTime <= CurrentDate && pt.FinishDateTime >= CurrentDate ) {
				activeTasks.Add( pt );
			} else {
				unstartedTasks.Add( pt );
			}
		}

		int TaskIndexComparison ( ProgrammeTask t1 , ProgrammeTask t2) => taskIndexLookup[t1].CompareTo( taskIndexLookup[t2] );
		
		// Complete tasks: latest finish first, so the most recently finished work wins shared
		// instances.
		completeTasks.Sort((t1, t2) =>
		{
			int compareResult = t2.FinishDateTime.Value.CompareTo(t1.FinishDateTime.Value);
			// If the finish dates are the same, sort by list order to ensure everything is the same every time.
			return compareResult == 0 ? TaskIndexComparison( t1 , t2 ) : compareResult;
		} );
		
		// Active tasks: latest start first.
		activeTasks.Sort((t1, t2) =>
		{
			int compareResult = t2.StartDateTime.Value.CompareTo(t1.StartDateTime.Value);
			// If the start dates are the same, sort by list order to ensure everything is the same every time.
			return compareResult == 0 ? TaskIndexComparison( t1 , t2 ) : compareResult;
		} );
		
		// Unstarted tasks: earliest start first, so the next work to begin wins.
		unstartedTasks.Sort((t1, t2) => 
		{
			int compareResult = t1.StartDateTime.Value.CompareTo(t2.StartDateTime.Value);
			// If the start dates are the same, sort by list order to ensure everything is the same every time.
			return compareResult == 0 ? TaskIndexComparison( t1 , t2 ) : compareResult;
		} );
	}

	/// <summary>
	/// Each task, in the given order, offers its links in priority order, and each link takes only
	/// instances still in the pool. With a pool of {0, 1, 2}, a link targeting {1, 2, 5} claims {1,
	/// 2} and leaves {0}; a later link targeting {1} gets nothing and adds no claim.
	/// </summary>
	private void ClaimLinksForTasks ( IEnumerable<ProgrammeTask> taskList , TaskState taskState , Dictionary<IProjectObjectCommon, HashSet<int>> availableLinks , List<TaskLinkClaim> allClaims)
	{
		foreach ( ProgrammeTask task in taskList ) {
			List<TaskBimLinks> sortedBimLinks = new List<TaskBimLinks>();
			sortedBimLinks.AddRange(task.BimLinks);
			
			sortedBimLinks.Sort((a, b) => GetBimLinkPriority(a).CompareTo(GetBimLinkPriority(b)));
			
			foreach ( TaskBimLinks bl in sortedBimLinks ) {
				if ( ProjectObjectManager.TryFindProjectObject( bl.ManagedModelName , out IProjectObject io ) ) {
					IReadOnlyList<int> targetInstances = bl.GetLinkedInstances( io );
					// Skips links with no targets and objects that are not BIM instances in the
					// pool.
					if ( CollectionExtensions.IsNullOrEmpty( targetInstances ) || !availableLinks.TryGetValue( io , out HashSet<int> availableInstances ) ) continue;

					var newInstances = new HashSet<int>();
					foreach ( int i in targetInstances ) {
						if ( availableInstances.Remove( i ) ) {
							newInstances.Add( i );
						}
					}

					if ( CollectionExtensions.IsNullOrEmpty( newInstances ) ) continue;
					
					//allocate.
					allClaims.Add( new TaskLinkClaim(task, taskState, bl.BehaviourType, io, newInstances) );
				}
			}
		}
	}

	private static int GetBimLinkPriority(TaskBimLinks bimLinks) {
		Type bimLinkType = bimLinks.GetType();
		// Lookup is by exact runtime type, so a subclass of a listed link type gets the fallback
		// priority.
		return BimLinkPriorityCache.TryGetValue( bimLinkType , out var priority ) ? priority : BimLinkPriorityCache.Count + 1;
	}

	/// <summary>
	/// Contract-model links show when complete or active, proposed-model links when unstarted or
	/// active, search links only when active; only active claims may dither. Instances in no shown
	/// claim stay unshown, and a task-linked model with no shown instances is hidden whole.
	/// </summary>
	private void ApplyClaimsVisibility (List<TaskLinkClaim> claims)
	{
		Dictionary<IProjectObjectCommon, HashSet<int>> instancesToShow = new Dictionary<IProjectObjectCommon , HashSet<int>>();
		Dictionary<IProjectObjectCommon , HashSet<int>> instancesToDither = new Dictionary<IProjectObjectCommon, HashSet<int>>();

		foreach (TaskLinkClaim claim in claims)
		{
			bool applyClaim = false;
			bool dither = false;
			
			
			if(claim.BehaviourType == TaskIfcBehaviourType.ContractModelDisplay)
			{
				if(claim.State == TaskState.Complete)
				{
					applyClaim = true;
					dither = false;
				}
				else if(claim.State == TaskState.Active)
				{
					applyClaim = true;
					dither = GetDitherForActiveTask(claim.Task);
				}
			}
			else if(claim.BehaviourType == TaskIfcBehaviourType.ProposedModelDisplay)
			{
				if (claim.State == TaskState.Unstarted)
				{
					applyClaim = true;
					dither = false;
				}
				else if(claim.State == TaskState.Active)
				{
					applyClaim = true;
					dither = GetDitherForActiveTask(claim.Task);
				}
			}
			else if (claim.BehaviourType == TaskIfcBehaviourType.Search)
			{
				if (claim.State == TaskState.Active)
				{
					applyClaim = true;
					dither = GetDitherForActiveTask(claim.Task);
				}
			}

			if (applyClaim)
			{
				if ( !instancesToShow.TryGetValue( claim.ProjectObject, out var claimedInstances ) )
				{
					claimedInstances = new HashSet<int>();
					instancesToShow[claim.ProjectObject] = claimedInstances;
				}
				
				claimedInstances.UnionWith(claim.InstanceIds);

				if (dither)
				{
					if ( !instancesToDither.TryGetValue( claim.ProjectObject , out var ditheredInstances ) )
					{
						ditheredInstances = new HashSet<int>();
						instancesToDither[claim.ProjectObject] = ditheredInstances;
					}
					
					ditheredInstances.UnionWith(claim.InstanceIds);
				}
			}
		}

		HashSet<IProjectObjectCommon> alreadyShownBims = new HashSet<IProjectObjectCommon>();

		foreach ( IProjectObject bim in ProjectObjectManager.BimInstances ) {
			// Models with no entry in ModelLinkedInstances keep whatever masks they have.
			if ( !TaskVisibility.ModelLinkedInstances.ContainsKey( bim ) ) continue; // cycle if this isn't a local task-linked bim
			if ( !alreadyShownBims.Add( bim ) ) continue; // cycle if we've already shown this bim

			List<int> instanceList = null;
			
			if ( instancesToShow.TryGetValue( bim , out var claimedInstances ) ) {
				instanceList = claimedInstances.ToList();
			}

			if ( !CollectionExtensions.IsNullOrEmpty( instanceList ) ) {
				bim.ModelLinker.SetInstancesShown(MaskPriority, instanceList, true ); 
			}
			else {
				bim.ModelLinker.Hide(MaskPriority);
			}

			// Models with no dithered claim have their dither mask removed so earlier dithering
			// does not linger.
			if ( instancesToDither.TryGetValue( bim , out var ditheredInstances ) ) {
				instanceList = ditheredInstances.ToList();
				if ( !CollectionExtensions.IsNullOrEmpty( instanceList ) ) {
					bim.ModelLinker.SetInstancesDithered(MaskPriority, instanceList, true ); 
				}
			} else {
				bim.ModelLinker.UnDither(MaskPriority);
			}
		}
	}

	/// <summary>
	/// Dithers unless colour visualisation is on and the task has visualisation data with Dither
	/// off.
	/// </summary>
	private bool GetDitherForActiveTask ( ProgrammeTask task ) {
		return ( !BimCvsPrefs.EnableVisualisation.Value || !BimLinkVisualisations.TryGet( task.UniqueId , out BimLinkVisualisationSetData data ) || data.Dither ) ;
	}

	/// <summary>
	/// Merges claims sharing a Key by union of their ids, keeping the first claim's task, state and
	/// behaviour type. A manual claim {1} and an IFC claim {4} for one task and object become one
	/// claim {1, 4} with the manual behaviour, since manual links are sorted first.
	/// </summary>
	private List<TaskLinkClaim> FlattenClaims(List<TaskLinkClaim> claims)
	{
		Dictionary<string, List<TaskLinkClaim>> flattening = ObjectPool.AcquireDictionary<string , List<TaskLinkClaim>>();

		foreach ( TaskLinkClaim claim in claims ) {
			if ( !flattening.TryGetValue( claim.Key , out List<TaskLinkClaim> claimGroup ) ) {
				claimGroup = new List<TaskLinkClaim>();
				flattening[claim.Key] = claimGroup;
			}
			claimGroup.Add(claim);
		}

		List<TaskLinkClaim> retVal = new List<TaskLinkClaim>(flattening.Count);
		
		foreach ( var kvp in flattening ) {
			TaskLinkClaim firstClaim = kvp.Value[0];
			HashSet<int> totalIds = new HashSet<int>();
			totalIds.UnionWith( firstClaim.InstanceIds );
			
			for ( int i = 1; i < kvp.Value.Count ; i++ ) {
				totalIds.UnionWith(kvp.Value[i].InstanceIds);
			}
			retVal.Add( new TaskLinkClaim( firstClaim.Task , firstClaim.State , firstClaim.BehaviourType , firstClaim.ProjectObject , totalIds ) );
		}
		
		// The pooled dictionary is released only after its contents are copied into the new list,
		// which is what gets returned.
		ObjectPool.Release( flattening );
		return retVal;
	}
	
	/// <summary>
	/// Only claims whose task has visualisation data are passed on; the data itself is only used as
	/// a presence check.
	/// </summary>
	private void ApplyCVSClaims (List<TaskLinkClaim> currentCVSClaims, bool regatherLinks) {
		if(!BimCvsPrefs.EnableVisualisation.Value) return;
		
		foreach ( TaskLinkClaim claim in currentCVSClaims ) {
			if ( !BimLinkVisualisations.TryGet( claim.Task.UniqueId , out BimLinkVisualisationSetData data ) ) continue;
			BimCvsSettingsLibrary.TryAddOrMarkBimTask( claim.ProjectObject , claim.Task , claim.InstanceIds , regatherLinks );
		}
	}
	

	/// <summary>
	/// Edits and link reassignments reset the task's colour state in the library; the visibility
	/// lists are not rebuilt here.
	/// </summary>
	private void OnProgrammeTaskChanged ( ProgrammeTask task ) {
		BimCvsSettingsLibrary.TryResetTask( task );
	}

	private void OnProgrammeTaskRemoved ( ProgrammeTask task ) {
		BimCvsSettingsLibrary.TryRemoveTask( task );
	}
	
	private void OnObjectLoaded ( IProjectObject projectObject ) {
		DelayedUpdateLists();
	}

	private void OnBimLinkVisualisationsChanged (BimLinkVisualisationSetData _ )
	{
		DelayedUpdateLists();
	}

	private void OnObjectRemoved ( IProjectObject projectObject ) {
		// The object is dropped from the colour library at once, ahead of the deferred rebuild.
		BimCvsSettingsLibrary.TryRemoveBim(projectObject);
		DelayedUpdateLists();
	}
	
	/// <summary>
	/// Object loads and removals, visualisation changes and link-collection changes come here
	/// instead of calling UpdateLists directly.
	/// </summary>
	private void DelayedUpdateLists () => DelayCall.AddUnique( UpdateLists );
	
	// Rebuilds the task-linked instance sets and the project object / task links,
	// then updates the visibility of the models against them.
	private void UpdateLists () {
		// Clearing first removes instances and masks left by tasks or links that no longer exist.
		ClearModels();

		ProjectObjectTaskLinks.Clear();

		// Go through all of our tasks looking for those with BIM links... 
		for ( int j = 0 ; j < LinkedTasks.Count ; j++ ) {
			for (int i = 0 ; i < LinkedTasks[j].BimLinks.Count ; i++ ) {
				TaskBimLinks bimLink = LinkedTasks[j].BimLinks[i];
				
				// If we find one with a BIM link, match it to a bim.
				if ( !ProjectObjectManager.TryFindProjectObject( bimLink.ManagedModelName , out IProjectObject projectObject ) ) {
					// Links naming a model that is not loaded are skipped and add no entry.
					continue;
				}
			
				// Add our instance.
				CollectTaskBimInstances( bimLink , projectObject , TaskVisibility.ModelLinkedInstances );

				// Record the project object / task link, which allows for state to be tracked.
					ProjectObjectTaskLinks.Add( projectObject , LinkedTasks[j] , bimLink );
			}
		}
		
		// Visibility is applied before the event is raised, so subscribers see the rebuilt data.
		ApplyModelVisibility();
		AfterUpdateLists();
	}

	/// <summary>
	/// Adds a link's valid instance ids to the object's set, creating the entry even when none are
	/// added, so ApplyClaimsVisibility still treats the model as task-linked and hides it whole.
	/// </summary>
	private static void CollectTaskBimInstances (
		TaskBimLinks bimLinks, 
		IProjectObjectCommon projectObject, 
		IDictionary<IProjectObjectCommon, HashSet<int>> instanceSets)
	{
		if (!instanceSets.TryGetValue(projectObject, out HashSet<int> instanceSet)) {
			instanceSet = new HashSet<int>();
			instanceSets.Add(projectObject, instanceSet);  // Only add if not exists
		}
		IReadOnlyList<int> linkedInstances = bimLinks.GetLinkedInstances(projectObject);
		// A null list leaves the empty entry in place.
		if(linkedInstances is null) return;
		
		int invalidCount = 0;
		
		uint instanceCount = (uint)projectObject.ModelLinker.InstanceCount;
		int linkedInstancesCount = linkedInstances.Count;

		for ( int i = 0 ; i < linkedInstancesCount ; i++ ) {
			int instanceID = linkedInstances[i];
			
			// The uint casts turn negative ids into huge values, so one comparison rejects both
			// negatives and ids past the end. With an instance count of 5, ids {-1, 2, 7} add 2
			// and count 2 as invalid.
			if((uint)instanceID < instanceCount)
					instanceSet.Add(instanceID);
			else
			{
				invalidCount++;
			}
		}

		if ( invalidCount > 0 )
		{
			// One warning per link sums up the invalid ids rather than logging each one.
			Debug.LogWarning($"{bimLinks.GetType()} on '{projectObject.Data.ModelFileName}' contains invalid sub-object instance IDs:"+
						  $"\n- Instance Count: {instanceCount}"+
						  $"\n- Linked Instances: {linkedInstances.Count}" +
						  $"\n- Invalid ID Count: {invalidCount}", projectObject as UnityEngine.Object);
		}
	}
}
