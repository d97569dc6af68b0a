/*
 * Base for work zones, adding a capacity and a height that can never be negative to the shared
 * shape data. Removal, task edits and committed transforms all go through the work zone data
 * controller. A committed transform also registers an undo entry holding the transform from before
 * the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

    public abstract class WorkZoneData : ShapeData
    {
        public float Capacity;

        private float _height = 0.01f;
        
        public float Height
        {
            get => _height;
            // Clamps at zero: setting -2 stores 0, while 0.5 is kept as is.
            set => _height = Math.Max(value, 0);
        }

        public WorkZoneData()
        {
        }

        /// <summary>
        /// A null positions list in the create data leaves Positions null, which IsValid treats as
        /// invalid.
        /// </summary>
        public WorkZoneData(string guid, WorkZoneCreateData createData)
            : base(guid, createData.Name, createData.Color, createData.TaskIds, createData.Transform, createData.Positions?.ConvertAll(x => x.ToVector3()))
        {
        }

        public override void CopyFrom(IShapeData other)
        {
            base.CopyFrom(other);
            // Height and Capacity come across only from another work zone; other shape types copy
            // just the base fields.
            if (other is WorkZoneData workZone)
            {
                Height = workZone.Height;
                Capacity = workZone.Capacity;
            }
        }

        public override string GetDescriptionInternal()
        {
            return $"Zone [{Positions.SafeCount()}]";
        }

        public override void Remove()
        {
            Injector.Resolve<IWorkZoneDataController>().SetRemoved(GUID, true);
        }

        public override void SetTasks(HashSet<int> taskIds)
        {
            Injector.Resolve<IWorkZoneDataController>().EditProperties(GUID, Name, Color, taskIds);

        }

        protected override void EndTransforming()
        {
            // The old transform and the current undo group are captured before the controller
            // call, since the callback may run later and builds the undo entry from them.
            VbTransform oldTransform = this.VbTransform;
            VbTransform newTransform = VbTransformExtensions.From(this.transform);

            var workZoneDataController = Injector.Resolve<IWorkZoneDataController>();
            IUndoRedoGroup undoRedoGroup = IUndoRedoGroup.Current;
            workZoneDataController.SetTransform(GUID, newTransform, result =>
            {
                var oldTransformData = new WorkZoneTransformData(oldTransform);

                var transformData = new TypedEvent<WorkZoneTransformData>(result);
                transformData.Data.DontIgnoreLocal = oldTransformData.DontIgnoreLocal = true;
                transformData.SerializeData();

                RegisterUndo(transformData, oldTransformData, undoRedoGroup);
            }, () => TransformableUtils.Transformed(this));
        }
    }
