/*
 * Makes sure each distinct model data is downloaded and loaded only once. It keeps one
 * ResourceModel per equal data, queues new ones on a coroutine runner and attaches each caller's
 * callback. Finished models are parented under a hidden group object and reported through
 * OnModelLoaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELSANIA.Resources
{
	public class ResourceModelLoader: IResourceModelLoader, IDisposable
	{
		public readonly References MyReferences;
		public readonly IEnumeratorRunner DownloadAndLoadRunner;
		
		/// <summary>
		/// The empty handler lets OnModelLoaded be invoked without a null check.
		/// </summary>
		public event Action<IResourceModel> OnModelLoaded = (IResourceModel data) => { };
		public readonly Dictionary<ResourceModelData, IResourceModel> ModelDataToModel = new Dictionary<ResourceModelData, IResourceModel>();
		
		/// <summary>
		/// Created lazily and rebuilt if it was destroyed. It is inactive, so the loaded models
		/// parented under it stay hidden.
		/// </summary>
		private Transform Group
		{
			get
			{
				if( this._group.IsNullOrDestroyed() )
				{
					GameObject group = new GameObject( "ResourceModelLoader" );
					group.SetActive( false );
					this._group = group.transform;
				}
				return this._group;
			}
		}
		private Transform _group;
		
		public ResourceModelLoader( References references )
		{
			this.MyReferences     = references;
			this.DownloadAndLoadRunner = new IEnumeratorRunner( 10, this.MyReferences.Coroutines );
		}
		
		/// <summary>
		/// Disposes only the runner. Cached models and the group remain.
		/// </summary>
		public void Dispose()
		{
			this.DownloadAndLoadRunner.Dispose();
		}

		public void DownloadAndLoad( ResourceModelData modelData, Action<IResourceModel> onLoaded, bool withNotification )
		{
			// If first load of this model.
			if( !this.ModelDataToModel.TryGetValue( modelData, out IResourceModel model ) )
			{
				// The notification choice is fixed at the first request, and withNotification on
				// later calls for the same data has no effect.
				model = new ResourceModel( this.MyReferences, modelData, this.OnLoaded, withNotification ? Notifications.Create( modelData.Name, NotificationStatus.None ) : null );
				this.ModelDataToModel.Add( modelData, model );
			}
			
			// Act based on state.
			switch( model.State )
			{
				// Finished models, including failed ones, call back at once within this call.
				case ResourceModelState.LoadedOrFailed:
					onLoaded.Invoke( model );
					break;
				// A pending model just gets one more listener.
				case ResourceModelState.Queued:
				case ResourceModelState.Downloading:
					model.OnLoaded += onLoaded;
					break;
				// Only the first request queues the work.
				case ResourceModelState.Default:
					model.OnLoaded += onLoaded;
					this.QueueModel( model );
					break;
			}
		}

		private void QueueModel( IResourceModel model )
		{
			model.QueueDownloadAndLoad( this.DownloadAndLoadRunner );
		}

		/// <summary>
		/// After a failure GameObject is null, so parenting is skipped but the event still fires.
		/// </summary>
		private void OnLoaded( IResourceModel model )
		{
			// Parent to group.
			if( !model.GameObject.IsNullOrDestroyed() )
				model.GameObject.transform.SetParent( this.Group );

			// Notify instance that a model has loaded.
			this.OnModelLoaded( model );
		}

		public class References
		{
			public readonly IPrefabDefinitions PrefabDefinitions;
			public readonly ICoroutineRunner Coroutines;
			public readonly ICloudFilesApi CloudFiles;
			public readonly IResourceLibrary ResourceLibrary;
		
			public References( IPrefabDefinitions prefabDefinitions, ICoroutineRunner coroutines, ICloudFilesApi cloudFiles, IResourceLibrary resourceLibrary )
			{
				PrefabDefinitions = prefabDefinitions;
				Coroutines = coroutines;
				CloudFiles = cloudFiles;
				this.ResourceLibrary = resourceLibrary;
			}
		}
	}
}
