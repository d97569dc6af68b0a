/*
 * Connects the parent and path menu to the keyframe editor's current target. Choosing a path sets
 * every selected keyframe object's ParentGuid, editing progress writes it to each selected object,
 * and the closest-progress button recaptures their transforms. Each edit increments
 * KeyframeModificationCount, which, like a target change, queues a deferred Refresh. Refresh
 * summarizes the selected keyframes back into the menu's Progress and ClosestProgress while
 * suppressing the menu's own change handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX;

namespace TELSANIA.Resources
{
	public class ResourcePathingMenuViewController : IDisposable
	{
		public readonly IResourceParentMenu ResourceParentMenu;
		public readonly IPathDataController PathDataController;
		public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
		public readonly IResourceInstanceSelection Selection;
		
		/// <summary>
		/// A counter rather than a flag, so suppressed sections can nest; while it is above zero,
		/// ParentPathData and Progress changes are treated as echoes of Refresh and ignored.
		/// </summary>
		private int _ignoreViewChanges = 0;
		
		public ResourcePathingMenuViewController(
			IResourceParentMenu resourceParentMenu,
			IPathDataController pathDataController, 
			IResourceKeyframeEditor resourceKeyframeEditor, 
			IResourceInstanceSelection selection)
		{
			ResourceParentMenu = resourceParentMenu;
			PathDataController = pathDataController;
			ResourceKeyframeEditor = resourceKeyframeEditor;
			Selection = selection;
			
			ResourceParentMenu.ParentPathData.OnValueChangedTo += OnParentNameDropdownChanged;
			ResourceParentMenu.OnSetClosestProgressClicked += OnSetClosestProgressButtonClicked;
			ResourceParentMenu.GetPaths += GetAllAvailablePaths;
			ResourceKeyframeEditor.Target.OnValueChanged += DelayedRefresh;
			ResourceKeyframeEditor.KeyframeModificationCount.OnValueChanged += DelayedRefresh;
			ResourceParentMenu.Progress.OnValueChangedTo += OnProgressChangedTo;
			
			DelayedRefresh();
			_ignoreViewChanges = 0;
		}
		
		public void Dispose()
		{
			ResourceParentMenu.ParentPathData.OnValueChangedTo -= OnParentNameDropdownChanged;
			ResourceParentMenu.OnSetClosestProgressClicked -= OnSetClosestProgressButtonClicked;
			ResourceParentMenu.GetPaths -= GetAllAvailablePaths;
			ResourceKeyframeEditor.Target.OnValueChanged -= DelayedRefresh;
			ResourceKeyframeEditor.KeyframeModificationCount.OnValueChanged -= DelayedRefresh;
			ResourceParentMenu.Progress.OnValueChangedTo -= OnProgressChangedTo;
			_ignoreViewChanges = 0;
		}
		
		private void OnParentNameDropdownChanged(PathData pathData)
		{
			if (_ignoreViewChanges > 0)
			{
				return;
			}
			
			if (!ResourceKeyframeEditor.TryGetTarget(out IResourceKeyframeTargetInfo selected))
			{
				return;
			}
			
			// A cleared dropdown leaves the existing parent GUIDs unchanged.
			if (pathData == null)
			{
				return;
			}
			
			string parentGuid = pathData.GUID;
			
			foreach (ResourceKeyFrameObjectInfo keyframe in selected.SelectedObjects)
			{
				keyframe.ParentGuid = parentGuid;
			}
			
			Transformers.Instance.TryGet(parentGuid, out ITransformer transformer);
			ResourceParentMenu.Parent.Value.ForceSetValue(transformer);
			
			// Bumping the count also schedules a refresh through the constructor's subscription to
			// it.
			ResourceKeyframeEditor.KeyframeModificationCount.Value++;
			DelayedRefresh();
		}
		
		private void OnProgressChangedTo(MixedValue<float> mixed)
		{
			if (_ignoreViewChanges > 0)
			{
				return;
			}
			
			// Nothing is applied unless TryGetValue yields a single progress value.
			if (!mixed.TryGetValue(out float value))
			{
				return;
			}
			
			if (!ResourceKeyframeEditor.TryGetTarget(out IResourceKeyframeTargetInfo target))
			{
				return;
			}
			
			foreach (ResourceKeyFrameObjectInfo selected in target.SelectedObjects)
			{
				// Every selected object gets the same progress, and each then applies its
				// transform from it.
				selected.Progress = value;
				selected.ApplyTransform();
			}
			
			// No direct DelayedRefresh here; the count change schedules it through the
			// subscription.
			ResourceKeyframeEditor.KeyframeModificationCount.Value++;
		}
		
		private void OnSetClosestProgressButtonClicked()
		{
			if (!ResourceKeyframeEditor.TryGetTarget(out IResourceKeyframeTargetInfo selected))
			{
				return;
			}
			
			foreach (ResourceKeyFrameObjectInfo resource in selected.SelectedObjects)
			{
				// The menu catches up through the Refresh scheduled by the count bump below.
				resource.CaptureTransform(true);
			}
			
			ResourceKeyframeEditor.KeyframeModificationCount.Value++;
		}
		
		private List<PathData> GetAllAvailablePaths()
		{
			return PathDataController.AllPaths.Values.ToList();
		}
		
		private void DelayedRefresh()
		{
			// Queued through DelayCall rather than run now, so handlers that fire together lead to
			// a later refresh instead of immediate ones.
			DelayCall.AddUnique(Refresh);
		}
		
		private void Refresh()
		{
			// With no target, the menu keeps whatever values it last showed.
			if (!ResourceKeyframeEditor.TryGetTarget(out IResourceKeyframeTargetInfo selected))
			{
				return;
			}
			
			MixedValue<string> parentName = default;
			MixedValue<float> progress = default;
			MixedValue<float> closestProgress = default;
			
			foreach (ResourceKeyFrameObjectInfo keyframe in selected.SelectedObjects)
			{
				// Only keyframe objects whose resource is also in the instance selection
				// contribute to the summary.
				if (Selection.Contains(keyframe.Object.Resource))
				{
					Transformers.Instance.TryGet(keyframe.ParentGuid, out ITransformer transformer);
					IPathObject path = transformer as IPathObject;
					parentName.SetValue(path?.DisplayName);
					// Once closestProgress is mixed, GetClosestProgress is not called for the
					// remaining objects; an object whose parent is not a path contributes NaN.
					if (!closestProgress.IsMixed)
					{
						closestProgress.SetValue(path?.GetClosestProgress(keyframe.Object.transform.position.ToVbVector3()) ?? float.NaN);
					}
					progress.SetValue(keyframe.Progress);
				}
			}
			
			// Bracketing the writes makes OnProgressChangedTo ignore the change they raise;
			// without it, a refresh would write progress back to every selected object and bump
			// the count again.
			_ignoreViewChanges++;
			ResourceParentMenu.ClosestProgress.Value = closestProgress.ValueOrNaN();
			ResourceParentMenu.Progress.Value = progress;
			_ignoreViewChanges--;
		}
	}
}
