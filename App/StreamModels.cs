/*
 * Keeps one instantiated StreamModel for each filtered stream object in the shared Models list.
 * The Controller listens for objects entering and leaving the filtered set. When an object enters,
 * it subscribes to the object's model prefab value and asks the object to load it; every change of
 * that value destroys the old instance and creates a new one. When an object leaves, the
 * Controller destroys its instance and drops the subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StreamModels : IStreamModels
{
    public class Controller
    {
        public readonly IInbuiltModels InbuiltModels;
        public readonly IStreamModels StreamModels;
        public readonly ISensGridModels SensGridModels;
        private readonly Dictionary<StreamObject, Action> StreamObjectToRefreshModel = new Dictionary<StreamObject, Action>();

        public Controller(IInbuiltModels inbuiltModels, IStreamModels streamModels, ISensGridModels sensGridModels)
        {
            InbuiltModels = inbuiltModels;
            StreamModels = streamModels;
            SensGridModels = sensGridModels;
            SensGridModels.FilteredObjects.AddEvents(OnObjectActivated, OnObjectDeactivated);
        }

        private void OnObjectActivated(StreamObject streamObject)
        {
            // The delegate is stored for each object so that this same instance can be
            // unsubscribed on deactivation; a fresh lambda would not match it.
            StreamObjectToRefreshModel[streamObject] = () => RefreshItemModel(streamObject);
            streamObject.Item.Model.OnValueChanged += StreamObjectToRefreshModel[streamObject];
            streamObject.Item.LoadModel();
        }

        private void OnObjectDeactivated(StreamObject streamObject)
        {
            if(StreamObjectToRefreshModel.TryGetValue(streamObject, out var refreshEvent))
            {
                DestroyItemModel(streamObject);
                streamObject.Item.Model.OnValueChanged -= refreshEvent;
                StreamObjectToRefreshModel.Remove(streamObject);
            }
        }

        private void RefreshItemModel(StreamObject streamObject)
        {
            DestroyItemModel(streamObject);
            CreateItemModel(streamObject);
        }

        private void DestroyItemModel(StreamObject streamObject)
        {
            var index = StreamModels.Models.FindIndex(x => x.StreamObject == streamObject);
            if(index < 0)
            {
                return;
            }
            var model = StreamModels.Models[index];
            StreamModels.Models.RemoveAt(index);
            UnityEngine.Object.Destroy(model.gameObject);
        }

        private void CreateItemModel(StreamObject streamObject)
        {
            var prefab = streamObject.Item.Model.Value;
            if(prefab == null)
            {
                // An object without a prefab of its own falls back to the built-in model named
                // "Default"; if that is missing too, no model is created.
                if(InbuiltModels.TryGetModel("Default", out var model) == false || model.prefab == null)
                {
                    return;
                }
                prefab = model.prefab;
            }
            var clone = UnityEngine.Object.Instantiate(prefab);
            // The clone stays inactive until StreamObject is assigned, because StreamModel's Awake
            // and OnEnable read it once the GameObject is activated.
            clone.SetActive(false);
            var streamModel = clone.AddComponent<StreamModel>();
            streamModel.StreamObject = streamObject;
            clone.SetActive(true);
            StreamModels.Models.Add(streamModel);
        }
    }

    public EventfulList<StreamModel> Models { get; } = new EventfulList<StreamModel>();
}
