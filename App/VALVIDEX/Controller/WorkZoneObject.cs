/*
 * Scene object for one work zone that draws and collides through a ProceduralPolygonShape
 * component. Awake gets or adds that component, subscribes to its mesh-change events and runs both
 * handlers once, so renderers and colliders exist before any Data is assigned. Setting Data
 * rebuilds the shape from the zone's transform and outline, then applies the zone colour.
 */
using UnityEngine;

namespace VALVIDEX.Controller
{
    public class WorkZoneObject : ShapeObject<WorkZoneObject, WorkZoneData>, IWorkZoneObject
    {
        [field: SerializeField]
        public ProceduralPolygonShape ProceduralModel { get; private set; }
        
        public override bool SupportsScatter => true;

        protected virtual void Awake()
        {
            ProceduralModel = gameObject.GetOrAddComponent<ProceduralPolygonShape>();
            ProceduralModel.OnRenderMeshChanged += OnRenderMeshChanged;
            ProceduralModel.OnCollisionMeshesChanged += OnCollisionMeshesChanged;

            OnRenderMeshChanged();
            OnCollisionMeshesChanged();
        }

        private void OnRenderMeshChanged()
        {
            // The first call initialises the object with the shape's renderer and its current
            // colliders. Later calls only swap slot 0, so the renderer count stays the same.
            if (Renderers.IsNullOrEmpty())
            {
                Initialise(new Renderer[] { ProceduralModel.Renderer }, Colliders);
            }
            else
            {
                Renderers[0] = ProceduralModel.Renderer;
            }
        }

        private void OnCollisionMeshesChanged()
        {
            var colliders = ProceduralModel.ActiveColliders;
            // When the counts match, colliders are replaced in place. A different count, such as 2
            // held and 3 active, re-initialises with a copy of the new list.
            if (Colliders.SafeCount() == colliders.Count)
            {
                for (int i = 0; i < colliders.Count; i++)
                {
                    Colliders[i] = colliders[i];
                }
            }
            else
            {
                Initialise(Renderers, colliders.ToArray());
            }
        }

        public override WorkZoneData Data
        {
            get => base.Data;
            set
            {
                base.Data = value;
                ProceduralModel.SetTransform(value.VbTransform);
                // Only polygon zones get split convex colliders; box and cylinder zones are
                // generated with none.
                ProceduralPolygonGenerator.ColliderType colliderType = value is PolygonZoneData ? ProceduralPolygonGenerator.ColliderType.SplitConvex : ProceduralPolygonGenerator.ColliderType.None;
                ProceduralPolygonGenerator.Generate(ProceduralModel, value, colliderType);

                Color = value.Color.ToColor();
            }
        }
    }
}
