/*
 * Downloads one model file to local storage, builds a GameObject from it with glTFast and tells
 * listeners when the work has finished, whether it worked or not. The loader calls
 * QueueDownloadAndLoad, and the runner then drives DownloadAndLoad. That method picks either the
 * bucket download (prefabs) or the resource library download, then runs LoadModel. LoadModel turns
 * on the renderers, adds colliders, applies the discipline color and, for prefabs, wraps the model
 * in a pivot object. State moves from its initial value to Queued, Downloading and then
 * LoadedOrFailed. The coroutines pass their result through one shared bool reference.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VALVIDEX.Api;
using VALVIDEX.Placement;
using GLTFast;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace TELSANIA.Resources
{
	/// <summary>
	/// There is one instance for each distinct ResourceModelData, because the loader's dictionary
	/// is keyed by it. After a failure, GameObject and Renderers stay null.
	/// </summary>
	public class ResourceModel : IResourceModel
	{
		public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters( "VB.Resources.ResourceModel" );
		public static readonly int BaseColor = GLTFast.Materials.MaterialProperty.BaseColor;
		
		public event Action<IResourceModel> OnLoaded;
		public readonly ResourceModelLoader.References References;
		
		public ResourceModelData ModelData { get; }
		
		public ResourceData ResourceData => this.ModelData.ResourceData;
		public GameObject GameObject { get; private set; }
		public Renderer[] Renderers { get; private set; }
		public ResourceModelState State { get; private set; }
		public IRootNotification Notification { get; private set; }

		private IPrefabDefinitions PrefabDefinitions => this.References.PrefabDefinitions;
		private ICloudFilesApi CloudFiles => this.References.CloudFiles;

		private IResourceLibrary ResourceLibrary => this.References.ResourceLibrary;

		/// <summary>
		/// onLoaded is the loader's own handler. Each caller's handler is added later through the
		/// OnLoaded event.
		/// </summary>
		public ResourceModel( ResourceModelLoader.References references, ResourceModelData modelData, Action<IResourceModel> onLoaded, IRootNotification notification )
		{
			this.References = references;
			this.ModelData = modelData;
			this.OnLoaded = onLoaded;
			this.Notification = notification;
		}

		/// <summary>
		/// A Queued model can still start. The guard in DownloadAndLoad stops only a second run
		/// that arrives once the model is Downloading or finished.
		/// </summary>
		public void QueueDownloadAndLoad( IEnumeratorRunner runner )
		{
			runner.Queue( this.DownloadAndLoad() );
			this.State = ResourceModelState.Queued;
		}

		private IEnumerator DownloadAndLoad()
		{
			if( this.State is ResourceModelState.Downloading or ResourceModelState.LoadedOrFailed )
			{
				Debug.LogWarning( $"{this.ModelData.ModelFileName} was queued for download more than once with State: {this.State}" );
				yield break;
			}
			this.State                     = ResourceModelState.Downloading;
			using PooledReference<bool> success = PooledReference<bool>.Acquire( false );
			// subNotification is null when no notification was requested. Progress updates
			// therefore use ?., and only a failure creates a notification.
			ISubNotification subNotification = this.Notification?.AddSubNotification( "" );
			subNotification?.Set( "Downloading Resource Model", NotificationStatus.None );
			yield return this.DownloadModel( success );
			if( !success.value )
			{
				this.SetOrCreateFailureNotification( ref subNotification, "Failed to Download Resource Model" );
				// SetOrCreateFailureNotification has just made sure Notification is not null, so
				// no ?. is needed here.
				this.Notification.DeactivateAfterTime();
				// Listeners are called even when the download fails, so they must check for a null
				// GameObject.
				this.OnLoadingDone();
				yield break;
			}
			subNotification?.Set( "Loading Resource Model", NotificationStatus.None );
			yield return this.LoadModel( this.ModelData, success );
			if( success.value )
			{
				subNotification?.Set( "Loaded Resource Model", NotificationStatus.Complete );
				this.Notification?.DeactivateAfterTime();
			}
			else
			{
				this.SetOrCreateFailureNotification( ref subNotification, "Failed to Load Resource Model, Please reload the Project" );
				// A failed load removes the local copy so the next attempt downloads again. For
				// prefabs, DownloadModelAzure would otherwise find the existing file and reuse it.
				if( this.ModelData.IsPrefab )
				{
					GetAssetPath( this.ModelData.ModelBucketKey, this.ModelData.ModelObjectName, out _, out string assetPath );
					Delete( assetPath );
				}
				else
				{
					string relativePath = this.ResourceLibrary.GetModelPath( this.ModelData.ResourceData );
					FileUtilities.TryDeleteFile( Path.Combine( this.ResourceLibrary.Directory, relativePath ) );
				}
			}
			this.OnLoadingDone();
		}

		private void OnLoadingDone()
		{
			// State is set before the callbacks run, so handlers see the finished state, and later
			// loader requests call back at once.
			this.State = ResourceModelState.LoadedOrFailed;
			Extensions.InvokeAndClear( ref this.OnLoaded, this );
		}

		/// <summary>
		/// Failures always surface. A notification is created on demand even if the loader asked
		/// for none.
		/// </summary>
		private void SetOrCreateFailureNotification( ref ISubNotification subNotification, string message )
		{
			if( this.Notification == null )
				this.Notification = Notifications.Create( this.ModelData.ModelObjectName, NotificationStatus.None );
			
			// Make sure to set or create.
			if( subNotification == null )
				subNotification = this.Notification.AddSubNotification( message, NotificationStatus.Warning );
			else
				subNotification.Set( message, NotificationStatus.Warning );
		}

		private IEnumerator DownloadModel( Reference<bool> success )
		{
			// Prefabs come from a cloud bucket under their bucket key and object name. Everything
			// else comes from the resource library.
			if( this.ModelData.IsPrefab ) 
				return DownloadModelAzure( this.CloudFiles, this.ModelData.ModelFileName, this.ModelData.ModelBucketKey, this.ModelData.ModelObjectName, success );
			
			return this.DownloadModelFromLibrary( this.ResourceData, success );
		}

		/// <summary>
		/// For example, bucket "b" and object "chair.glb" give assetName "chair", assetPath
		/// ResourcesFolder+"/b/chair" and filePath ResourcesFolder+"/b/chair.glb".
		/// </summary>
		public static void GetPaths( string bucketKey, string objectKey, out string assetName, out string assetPath, out string filePath )
		{
			string extension = Path.GetExtension( objectKey );
			GetAssetPath( bucketKey, objectKey, out assetName, out assetPath );

			filePath = assetPath + extension;
		}

		public IEnumerator DownloadModelFromLibrary( ResourceData resource, Reference<bool> success )
		{
			return DownloadModelFromLibrary( this.ResourceLibrary, resource, success );
		}

		/// <summary>
		/// success is set to true only at the end. A null resource, a null task, a faulted task or
		/// an empty result exits early and leaves it unchanged. The download runs only when the
		/// librarian marks the file out of date; otherwise the local copy is used.
		/// </summary>
		public static IEnumerator DownloadModelFromLibrary( IResourceLibrary library, ResourceData resource, Reference<bool> success )
		{
			if( resource == null )
				yield break;

			string relativePath = library.GetModelPath( resource );
			library.Librarian.TryGetState( resource.Path, "/" + resource.ModelFileName, out FileLibraryItemState<ResourceData> state );
			if( state.IsOutOfDate )
			{
				Logger.IfEnabled?.LogFormat( relativePath, "Downloading Model" );
				using Task<string> asyncOperation = library.DownloadFile( relativePath );
				if( asyncOperation == null )
					yield break;
				// Waits one frame at a time until the task finishes, whatever its outcome.
				yield return new WaitUntil( () => asyncOperation.IsCompleted );
				if( asyncOperation.Status != TaskStatus.RanToCompletion || string.IsNullOrEmpty( asyncOperation.Result ) )
				{
					Debug.LogError( "Failed to Download Resource Model: " + relativePath );
					yield break;
				}
				Logger.IfEnabled?.LogFormat( relativePath, "Downloaded Model" );
				state.ApplyDateModifiedToFile();
			}
			else
			{
				Logger.IfEnabled?.LogFormat( relativePath, "Loading Previously Downloaded Resource Model:\n- File Path: " + ( library.Directory + "/" + relativePath ) );
			}

			if( success != null )
				success.value = true;
		}

		/// <summary>
		/// The network is skipped if the file already exists at filePath. Otherwise any of the
		/// three callbacks ends the wait loop, but only the completion callback sets success.
		/// </summary>
		public static IEnumerator DownloadModelAzure( ICloudFilesApi cloudFiles, string fileName, string bucketKey, string objectKey, Reference<bool> success )
		{
			GetPaths( bucketKey, objectKey, out _, out _, out string filePath );

			if( FileUtilities.Exists( filePath ) )
			{
				Logger.IfEnabled?.LogFormat( fileName, $"Loading Previously Downloaded Resource Model:\n- File Path: {filePath}" );

				if( success != null )
					success.value = true;
				
				yield break;
			}

			Logger.IfEnabled?.LogFormat( fileName, "Downloading Model" );

			bool downloading = true;
			cloudFiles.DownloadFile( bucketKey, objectKey, filePath, () =>
			{
				Logger.IfEnabled?.LogFormat( fileName, "Downloaded Model" );

				if( success != null )
					success.value = true;
				
				downloading = false;
			}, ( error ) =>
			{
				Debug.LogError( error.ToStringDetailed( "Failed to Download Resource Prefab model made from " + fileName ) );
				downloading = false;
			}, ( empty ) =>
			{
				Debug.LogError( "Resource Prefab Model Download Response Empty: " + fileName );
				downloading = false;
			} );

			while( downloading )
				yield return null;
		}

		private IEnumerator LoadModel( ResourceModelData modelData, Reference<bool> success )
		{
			string filePath;
			// The file path is built the same way GetPaths builds it, so it points at the file
			// DownloadModelAzure wrote.
			if( modelData.IsPrefab )
			{
				string bucketKey = modelData.ModelBucketKey;
				string objectKey = modelData.ModelObjectName;

				string extension = Path.GetExtension( objectKey );

				GetAssetPath( bucketKey, objectKey, out _, out string assetPath );

				filePath = assetPath + extension;
			}
			else
			{
				string relativePath = this.ResourceLibrary.GetModelPath( modelData.ResourceData );
				filePath = Path.Combine( this.ResourceLibrary.Directory, relativePath );
			}

			Logger.IfEnabled?.LogFormat( modelData.Name, "GltfAsset.Loading Resource Model from " + filePath );

			GameObject model = new GameObject
			{
				name = modelData.Name,
				tag = "LoadedModel"
			};
			VbGltfAsset gltfAsset = model.AddComponent<VbGltfAsset>();
			gltfAsset.disableRenderers = true;
			Task<bool> loading = gltfAsset.Load( filePath, null, SharedDeferAgent.Instance );
			
			while( !loading.IsCompleted )
				yield return null;

			// On failure the empty holder object is destroyed and GameObject stays null.
			if( loading.Result )
			{
				this.GameObject                    = model;
				// Renderers are captured before any pivoting, and the pivot offset and rotation
				// helpers work on this same array.
				this.Renderers                     = model.GetComponentsInChildren<Renderer>();
				
				foreach( Renderer renderer in this.Renderers )
					renderer.enabled = true;
				
				this.InitializeAnimation();
				this.ApplyVBColor( modelData );
				// Colliders are created before the pivot is adjusted.
				yield return this.Renderers.AddColliders( null, modelData.Name );

				// Only prefabs whose definition is found get a pivot parent. A new GameObject sits
				// at the world origin with no rotation, so the pivot starts there.
				if( this.ModelData.IsPrefab && this.PrefabDefinitions.TryGetDefinition( this.ModelData.PrefabDefinitionGUID, out PrefabDefinition definition ) )
				{
					PrefabDefinitionCreateData data = definition.PrefabData;
					GameObject pivot = new GameObject( data.DisplayName );
					model.transform.SetParent( pivot.transform, false );
					bool is180Pivot = data.PivotMode == PivotMode.Pivot_180;

					// Version 0 or lower uses only the older PivotOffset.
					if( data.Version <= 0 )
					{
						if( data.PivotOffset != VbVector3.Zero )
							ProjectObjectLoader.ApplyPivotOffset( this.Renderers, data.PivotOffset.ToVector3() );
					}
					else if( data.Version <= 1 )
					{
						// Version 1 turns the model half a turn. In Pivot_180 mode with a pivot
						// position, a second half turn cancels the first. Because the pivot is at
						// the origin, the offset is the negated position: a pivot position of
						// (1,0,2) gives (-1,0,-2).
						model.transform.Rotate( 0, 180, 0 );

						if( data.LocalPivotPosition != VbVector3.Zero )
						{
							Vector3 pivotPosition = pivot.transform.TransformPoint( data.LocalPivotPosition.ToVector3() );
							Vector3 pivotOffset   = pivot.transform.position - pivotPosition;
							ProjectObjectLoader.ApplyPivotOffset( this.Renderers, pivotOffset );
							
							if (is180Pivot)
								model.transform.Rotate( 0, 180, 0 );
							
						}
						else if( data.PivotOffset != VbVector3.Zero )
							ProjectObjectLoader.ApplyPivotOffset( this.Renderers, data.PivotOffset.ToVector3() );
					}
					else
					{
						// Version 2 and later turn the model half a turn, except version 3 in
						// Default mode and versions above 3 from the named data source. For
						// example, version 2 always turns, version 3 in Default mode does not, and
						// version 4 from that source does not.
						if( data.Version <= 2 || ( data.Version == 3 && data.PivotMode != PivotMode.Default ) || ( data.Version > 3 && data.DataSourceName != 
							"Bim360.Bucket" ) )
							model.transform.Rotate( 0, 180, 0 );

						if( data.LocalPivotPosition != VbVector3.Zero )
						{
							Vector3 pivotPosition = pivot.transform.TransformPoint( data.LocalPivotPosition.ToVector3() );
							Vector3 pivotOffset   = pivot.transform.position - pivotPosition;
							ProjectObjectLoader.ApplyPivotOffset( this.Renderers, pivotOffset );
						}

						if( data.LocalPivotRotation != VbQuaternion.Identity )
						{
							// The inverse of the stored rotation undoes the pivot's rotation.
							// Pivot_180 adds a further half turn about Y.
							Quaternion pivotRotation = Quaternion.Inverse( data.LocalPivotRotation.ToQuaternion() );

							if( is180Pivot )
								pivotRotation *= Quaternion.Euler( 0, 180, 0 );

							ProjectObjectLoader.ApplyPivotRotation( this.Renderers, pivot.transform.position, pivotRotation );
						}

						if( is180Pivot )
							model.transform.Rotate( 0, 180, 0 );
					}

					
					// The pivot becomes GameObject, so the loader parents the pivot rather than
					// the inner model.
					this.GameObject = pivot;
				}
				else
					this.GameObject = model;
			}
			else
				Object.Destroy( model );
			
			// Set on both paths. A false value makes DownloadAndLoad delete the local files.
			success.value = loading.Result;
		}

		private void InitializeAnimation()
		{
			// Ensure animation does not play automatically
			Animation animation = this.GameObject.GetComponentInChildren<Animation>();
			if( animation == null )
				return;
			
			animation.playAutomatically = false;
		}

		/// <summary>
		/// Tints only models created with asset data, and only the materials named vbmaterial.
		/// </summary>
		private void ApplyVBColor( ResourceModelData modelData )
		{
			// Do not apply VB color if this model did not have Asset Data.
			if( !modelData.HasAssetData )
				return;
			
			// Do not apply VB color if the asset data had no proper Resource Data.
			if( this.ResourceData == null )
			{
				Logger.IfEnabled?.LogFormat( modelData.Name, "Can't Apply Color without Resource Data" );
				
				return;
			}
			
			Color newDisciplineColor = this.ResourceData.DisciplineColor.ToColor();

			foreach( Renderer renderer in this.GameObject.GetComponentsInChildren<Renderer>() )
			{
				foreach( Material material in renderer.materials )
				{
					// Comparison ignores case after removing the instance suffix, so "VBMaterial
					// (Instance)" becomes "VBMaterial" and matches.
					if( !material.name.Replace( " (Instance)", "" ).Equals( "vbmaterial", StringComparison.OrdinalIgnoreCase ) )
						continue;
					
					// renderer.materials returns copies for each renderer, so only this model's
					// materials change.
					MaterialData.SetColorGLTF( material, newDisciplineColor );
				}
			}
		}

		private static string GetDirectory( string bucketKey )
		{
			// For example, bucket "b" gives ResourcesFolder+"/b/", with a trailing slash so an
			// asset name can be appended directly.
			return LorsaniaFolders.ResourcesFolder + "/" + bucketKey + "/";
		}

		private static void GetAssetPath( string bucketKey, string objectKey, out string assetName, out string assetPathWithoutExtension )
		{
			assetName = Path.GetFileNameWithoutExtension( objectKey );
			assetPathWithoutExtension = GetDirectory( bucketKey ) + assetName;
		}

		private static readonly string JsonSuffix       = ".json";
		private static readonly string ModelSuffix      = ".glb";
		private static readonly string ThumbnailSuffix  = "_thumbnail.png";

		/// <summary>
		/// Removes the JSON, model and thumbnail files stored next to each other under one asset
		/// path, using fixed suffixes.
		/// </summary>
		private static void Delete( string assetPath )
		{
			FileUtilities.TryDeleteFile( assetPath + JsonSuffix );
			FileUtilities.TryDeleteFile( assetPath + ModelSuffix );
			FileUtilities.TryDeleteFile( assetPath + ThumbnailSuffix );
		}
	}
}
