/*
 * Runs remote model generation jobs for automation definitions and either turns the result into a
 * project object or saves it as an IFC file. Generate and Download both build a string parameter
 * payload plus a points array, create the storage bucket, post the generate request, then poll the
 * job status in a coroutine until it completes, fails or times out. The completed job's id names
 * the output: Generate sends an event that creates the object and removes the replaced object once
 * the new one loads, while Download fetches the file from the bucket and writes it to the chosen
 * path.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VALVIDEX;
using VALVIDEX.Api.Forge.OSS;
using VALVIDEX.Utility;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using TELSANIA;

namespace Automation
{
	public class AutomationGenerator : IAutomationGenerator
	{
		/// <summary>
		/// Seconds between status requests, and the total seconds a job may run before polling
		/// gives up.
		/// </summary>
		public const float StatusPollingInterval = 1;
		public const float StatusPollingTimeOut = 300;
		public const string PointsParameter = "Points";

		public event System.Action OnGenerationComplete = () => { };
		public event System.Action OnDownloadComplete = () => { };
		
		private RhinoAPI API => LorsaniaCloud.RhinoAPI;
		public readonly IMainToken MainToken;
		public readonly IFileBrowserObject FileBrowserObject;
		public readonly IProjectController ProjectController;
		public readonly IProjectObjectController ProjectObjectController;
		public readonly ICoroutineRunner Coroutines;
		public readonly IWebRequester WebRequester;
		public readonly IEventSourcingApi EventSourcing;
		public readonly IObjectStorageService OSS;

		/// <summary>
		/// Shared by Generate and Download and post-incremented, so the first job's notification
		/// reads "Automation [0] name", the next [1], and so on.
		/// </summary>
		private int _jobIndex;
		
		public AutomationGenerator
		(
			IMainToken mainToken,
			IFileBrowserObject fileBrowserObject,
			IProjectController projectController,
			IProjectObjectController projectObjectController,

			ICoroutineRunner coroutines,
			IWebRequester webRequester,
			IEventSourcingApi eventSourcing,
			IObjectStorageService oss
		)
		{
			MainToken = mainToken;
			FileBrowserObject = fileBrowserObject;
			ProjectController = projectController;
			ProjectObjectController = projectObjectController;

			Coroutines = coroutines;
			WebRequester = webRequester;
			EventSourcing = eventSourcing;
			OSS = oss;
		}

		public void Generate(AutomationDefinition definition, string instanceName, 
			Dictionary<string, string> parameters, 
			IShapeData shape, IProjectObject projectObject)
		{
			// Without a shape or with no positions, nothing is sent and no notification is
			// created.
			if (shape == null || shape.Positions.IsNullOrEmpty())
			{
				return;
			}
			
			Dictionary<string, object> payload = CreatePayload(parameters, shape.Positions);
			AutomationGenerateRequest request = new()
			{
				BucketKey = OSS.GetAutomationBucketKey(),
				ToolName = definition.Name,
				OutputName = instanceName, 
				Parameters = payload
			};
			
			IRootNotification notification = Notifications.Create($"Automation [{_jobIndex++}] {instanceName}");
			GenerationDetails details = new(request, definition, instanceName, parameters, shape, notification);
			
			// The generate request is posted only once bucket creation completes, and polling
			// starts only from the post's callback, so these three steps run in this order.
			OSS.CreateBucket(request.BucketKey, notification, onComplete: () =>
			{
				WebRequester.Post(notification, request, API.Generate, webRequest =>
				{
					// The timed deactivation is cancelled while polling; the completion and
					// failure paths call DeactivateAfterTime again.
					details.Notification.CancelDeactivateAfterTime();
				
					Coroutines.StartCoroutine(OnGenerateRequestComplete(
						details, webRequest, id => { GenerationComplete(details, id, projectObject); }));
				});
			});
		}

		private static Dictionary<string, object> CreatePayload(Dictionary<string, string> parameters, List<Vector3> points)
		{
			Dictionary<string, object> payload = new();
				
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				payload[pair.Key] = pair.Value;
			}
			
			// Set after the parameters, so a parameter named "Points" is overwritten. For two
			// points the value is a float[2][3], one x, y, z triple per point.
			payload[PointsParameter] = GetPointsArray(points);

			return payload;
		}

		private static float[][] GetPointsArray(List<Vector3> list)
		{
			float[][] array = new float[list.Count][];
			for (int i = 0; i < list.Count; i++)
			{
				Vector3 point = list[i];
				array[i] = new []{ point.x, point.y, point.z };
			}
			return array;
		}

		public void Download(AutomationDefinition definition, string instanceName, 
			Dictionary<string, string> parameters, 
			IShapeData shape)
		{
			// A null or empty path ends the call before any job or notification is made.
			string saveFilePath = FileBrowser.ShowSaveDialog("Download Automation Model", "", instanceName,"ifc");
			if (string.IsNullOrEmpty(saveFilePath))
			{
				return;
			}

			VbVector3d gridOffset = ProjectController.ProjectData.gridOffset;
			Dictionary<string, object> payload = CreateDownloadPayload(parameters, shape, gridOffset);
			
			AutomationGenerateRequest request = new()
			{
				BucketKey = OSS.GetAutomationBucketKey(),
				ToolName = definition.Name,
				OutputName = instanceName, 
				Parameters = payload
			};
			
			IRootNotification notification = Notifications.Create($"Automation [{_jobIndex++}] {instanceName}");
			GenerationDetails details = new(request, definition, instanceName, parameters, shape, notification);
			
			OSS.CreateBucket(request.BucketKey, notification, onComplete: () =>
			{
				WebRequester.Post(notification, request, API.Generate, webRequest =>
				{
					details.Notification.CancelDeactivateAfterTime();
				
					Coroutines.StartCoroutine(OnGenerateRequestComplete(
						details, webRequest, id => { DownloadGenerationComplete(details, id, saveFilePath); }));
				});
			});
		}

		private static Dictionary<string, object> CreateDownloadPayload(Dictionary<string, string> parameters, IShapeData shape,
			VbVector3d gridOffset)
		{
			Dictionary<string, object> payload = new();
				
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				payload[pair.Key] = pair.Value;
			}
			
			payload[PointsParameter] = GetDownloadPointsArray(shape, gridOffset);

			return payload;
		}

		private static double[][] GetDownloadPointsArray(IShapeData shape, VbVector3d gridOffset)
		{
			double[][] array = new double[shape.Positions.Count][];

			// Unlike Generate, which sends the raw positions, download points are moved by the
			// shape's transform and then shifted by the project grid offset.
			shape.VbTransform.ToUnity(out Vector3 vbPosition, out Quaternion vbRotation);
			
			for (int i = 0; i < shape.Positions.Count; i++)
			{
				Vector3 point = vbPosition + vbRotation * shape.Positions[i];
				// The offset's z is added to the point's y and its y to the point's z. With offset
				// (10, 20, 30) and transformed point (1, 2, 3) the result is [11, 32, 23].
				array[i] = new []{ gridOffset.x + point.x, gridOffset.z + point.y, gridOffset.y + point.z};
			}
			
			return array;
		}
		
		private IEnumerator OnGenerateRequestComplete(GenerationDetails details, UnityWebRequest request, System.Action<string> onComplete)
		{
			string responseJson = request.downloadHandler.text;
			// The generate response carries the job id from which both the status URL and the
			// output file name are built.
			string id = JsonConvert.DeserializeObject<GenerationResponse>(responseJson).ID;

			ISubNotification generatingNotification = details.Notification.AddSubNotification("Generating");
	
			// The deadline is fixed before the first wait, and it is checked only after a response
			// that is not yet complete, so a job reported complete is still accepted late.
			float timeOut = Time.realtimeSinceStartup + StatusPollingTimeOut;
			while (true)
			{
				yield return new WaitForSeconds(StatusPollingInterval);
				string statusUrl = string.Format(API.Status, UnityWebRequest.EscapeURL(id));
				using (UnityWebRequest statusRequest = UnityWebRequest.Get(statusUrl))
				{
					MainToken.Authenticate(statusRequest);
					yield return statusRequest.SendWebRequest();
									
					// Any non-200 status response ends polling at once as a failure, with no
					// retry.
					if (statusRequest.responseCode != 200)
					{
						Debug.LogError($"Failed to get grasshopper job status at {statusUrl}: {statusRequest.downloadHandler.text}");
						AddFailureSubNotification("Generation Failed", details.Notification);
						break;
					}

					StatusResponse statusResponse = JsonConvert.DeserializeObject<StatusResponse>(statusRequest.downloadHandler.text);
					// A complete job with error set is a failure; only complete without error
					// reaches onComplete with the id.
					if (statusResponse.complete)
					{
						if (statusResponse.error)
						{
							Debug.LogError($"Grasshopper job {id} failed with status: [{statusResponse.status}] and message: {statusResponse.message}");
							AddFailureSubNotification("Generation Failed", details.Notification);
							break;
						}

						generatingNotification.Set("Generation Completed");
						onComplete.Invoke(id);
						break;
					}

					if (Time.realtimeSinceStartup > timeOut)
					{
						Debug.LogError($"Grasshopper job timed out after {StatusPollingTimeOut} seconds");
						AddFailureSubNotification("Generation Timed Out", details.Notification);
						break;
					}
				}
			}
		}

		private static void AddFailureSubNotification(string message, IRootNotification notification)
		{
			notification.AddSubNotification(message, NotificationStatus.Failed);
			notification.DeactivateAfterTime();;
		}

		private void GenerationComplete(GenerationDetails details, string id, IProjectObject projectObject)
		{
			details.Notification.DeactivateAfterTime(); 
			
			// Only Ifc is handled; other output types are logged but the object is still
			// created.
			switch (details.Definition.OutputType)
			{
				case AutomationOutputType.Ifc:
					break;
				default:
					UtilityLogger.LogUnhandled(details.Definition.OutputType);
					break;
			}
			// The job id serves as both the object's GUID and the file name, so the model is
			// looked up as "<id>.ifc" in the request's bucket.
			string fileName = $"{id}.ifc";
			ProjectObjectCreateData createData = new()
			{
				Transform = details.Shape.VbTransform,

				GUID = id,
				ModelFileName = fileName,
				BucketKey = details.Request.BucketKey,

				ObjectName = fileName,
				HasAssetData = false,
				IsTerrainCutting = details.Definition.CutTerrain,
				DataSourceName = "Bim360.Bucket"
			};

			AutomationObjectCreateData otherData = new
			(
				createData,
				details.Shape.Positions.ConvertAll(x => x.ToVbVector3()),
				details.Definition.Name,
				details.Definition.Shape.ToString(),
				details.Parameters, 
				true,
				details.InstanceName
			);
		
			// Both callbacks are empty, so nothing here waits on or reacts to the result of
			// sending the event.
			EventSourcing.SendEvent(
				createData.GUID,
				otherData,
				a => { },
				() => { });
			
			DestroyOldAfterNewLoads(projectObject, createData.GUID);
			OnGenerationComplete.Invoke();
		}

		private void DestroyOldAfterNewLoads(IProjectObject oldObject, string newGuid)
		{
			if (oldObject == null)
			{
				return;
			}

			// The old object is removed only when an object with the new GUID loads, and the local
			// handler then unsubscribes itself; loads of other objects are ignored. Nothing is
			// replaced when no old object was passed in.
			ProjectObjectController.OnProjectObjectLoaded += AddNewlyLoaded;
			return;

			void AddNewlyLoaded(IProjectObject projectObject)
			{
				if (projectObject.Data.GUID != newGuid)
				{
					return;
				}
				
				oldObject.Remove(false);
				ProjectObjectController.OnProjectObjectLoaded -= AddNewlyLoaded;
			}
		}
		
		private void DownloadGenerationComplete(GenerationDetails details, string id, string saveFilePath)
		{
			// Success and failure paths all end through Exit, so the notification is deactivated
			// and OnDownloadComplete is raised once per job.
			void Exit()
			{
				details.Notification.DeactivateAfterTime(); 
				OnDownloadComplete.Invoke();
			}

			AutomationOutputType outputType = details.Definition.OutputType;
			if (outputType != AutomationOutputType.Ifc)
			{
				details.Notification.AddSubNotification(
					$"Model OutputType {outputType} not supported, aborting.", NotificationStatus.Failed);
				UtilityLogger.LogUnhandled(outputType);
				Exit();
				return;
			}
			
			// Any existing file at the chosen path is deleted before the download starts, so a
			// failed download does not leave the earlier file there.
			FileUtilities.TryDeleteFile(saveFilePath);

			string fileName = $"{id}.ifc";
			
			ISubNotification notification = details.Notification.AddSubNotification("Downloading Model");
			// Fetches "<id>.ifc" from the bucket the job was posted with; the three callbacks
			// handle returned data, an error and an empty response.
			new DownloadDataTwoLegged(details.Request.BucketKey, fileName)
				.MakeRequest(
					data =>
					{
						FileUtilities.CreateDirectoryForFile(saveFilePath);
						File.WriteAllBytes(saveFilePath, data);
						notification.Set("Downloaded Model");
						Exit();
					},
					error =>
					{
						notification.Set("Failed to Download Model", NotificationStatus.Failed);
						Exit();
					},
					empty =>
					{
						notification.Set("Model Download Response Empty", NotificationStatus.Failed);
						Exit();
					});
		}
		
		/// <summary>
		/// Carries what a job needs through the bucket, post and polling callbacks.
		/// </summary>
		private readonly struct GenerationDetails
		{
			public readonly AutomationGenerateRequest Request;
			public readonly AutomationDefinition Definition;
			public readonly string InstanceName;
			public readonly Dictionary<string, string> Parameters;
			public readonly IShapeData Shape;
			public readonly IRootNotification Notification;
			
			public GenerationDetails
			(
				AutomationGenerateRequest request, AutomationDefinition definition, string instanceName, 
				Dictionary<string, string> parameters, IShapeData shape, IRootNotification notification
			)
			{
				Request = request;
				Definition = definition;
				InstanceName = instanceName;
				Parameters = parameters;
				Shape = shape;
				Notification = notification;
			}
		}

		private class GenerationResponse
		{
			public string ID;
		}
		
		private class StatusResponse
		{
			public string status;
			public string message;
			public bool complete;
			public bool error;
		}
	}
}
