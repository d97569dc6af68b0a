/*
 * Shows a parent indicator for each selected resource. Selection acquires a pooled view under a
 * holder object and shows it for the resource's distributable object. Deselection hides and
 * releases the first active view whose Resource equals the resource's DistributableObject.
 * Resources without a distributable object are ignored both ways.
 */
using System;
using UnityEngine;

namespace TELSANIA.Resources
{
	public class ResourceParentIndicatorController : IDisposable
	{
		public readonly IResourceInstanceSelection Selection;
		
		private readonly ActivePrefabPool<IResourceParentIndicatorView> Views = new();
		private Transform _activeViewParent;
		
		public ResourceParentIndicatorController(IResourceInstanceSelection selection, IAssetReferencesPC assetReferences)
		{
			Selection = selection;
			Views.Prefab = assetReferences.ResourceParentIndicatorView;
			Selection.AddEvents(OnResourceSelected, OnResourceDeselected);
		}
		
		public void Dispose()
		{
			Selection.RemoveEvents(OnResourceSelected, OnResourceDeselected);
		}
		
		private void OnResourceSelected(ResourceInstance resource)
		{
			if (resource.DistributableObject == null)
			{
				return;
			}
			
			// Created on first need, and recreated if Unity destroyed it, since a destroyed
			// Transform compares equal to null.
			if (_activeViewParent == null)
			{
				_activeViewParent = new GameObject("Resource Parent Indicators").transform;
			}
			
			IResourceParentIndicatorView view = Views.Acquire(_activeViewParent);
			view.Show(ObjectDistribution.DistributableObject(resource));
		}
		
		private void OnResourceDeselected(ResourceInstance resource)
		{
			if (resource.DistributableObject == null)
			{
				return;
			}
			
			foreach (IResourceParentIndicatorView view in Views.ActiveItems)
			{
				if (view.Resource == resource.DistributableObject)
				{
					view.Hide();
					Views.Release(view);
					break;
				}
			}
		}
	}
}
