/*
 * Holds the parent and path menu's state as observable values, and raises an event for each of its
 * three button clicks. The events start as empty delegates, so invoking them needs no null check.
 * GetMountPoints and GetPaths are settable delegates that other code fills.
 * ResourcePathingMenuViewController attaches GetAllAvailablePaths to GetPaths with +=, and a
 * multicast Func returns only the last handler's list.
 */
using System;
using System.Collections.Generic;

namespace TELSANIA.Resources
{
	public class ResourceParentMenu : IResourceParentMenu
	{
		public EventfulValue<MixedValue<ITransformer>> Parent { get; } = new();
		public EventfulValue<VbVector3d> PositionOffset { get; } = new();
		public EventfulValue<VbVector3d> RotationOffset { get; } = new();
		public EventfulValue<MixedValue<float>> Progress { get; } = new();
		public EventfulValue<float> ClosestProgress { get; } = new();
		public EventfulValue<bool> CanPickParent { get; } = new();
		public EventfulValue<bool> IsPickingParent { get; } = new();
		public EventfulValue<string> PickParentLabel { get; } = new();
		public EventfulValue<PathData> ParentPathData { get; } = new();
		
		public event Action OnPickParentClicked = () => { };
		public event Action OnSelectParentClicked = () => { };
		public event Action OnSetClosestProgressClicked = () => { };
		
		public Func<List<ResourceMountPoint>> GetMountPoints { get; set; }
		public Func<List<PathData>> GetPaths { get; set; }

		public void ClickPickParent()
		{
			OnPickParentClicked();
		}
		
		public void ClickSelectParent()
		{
			OnSelectParentClicked();
		}
		
		public void ClickSetClosestProgress()
		{
			OnSetClosestProgressClicked();
		}
	}
}
