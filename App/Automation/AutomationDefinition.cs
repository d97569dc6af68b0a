/*
 * Holds one automation definition's metadata and presents it to a collection view and selection
 * system. CreateInstance turns the definition into a new AutomationObjectData whose generator,
 * model and job names all equal the definition name and whose parameters start at their type's
 * default value strings. TryGetParameter finds a parameter by exact name.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Automation
{
    public class AutomationDefinition : ICollectionViewItemData, ISelectable
    {
        #region Public Properties And Fields

        public string Name { get; set; }
        /// <summary>
        /// Static and shared by every definition, so every item in the collection view shows this
        /// same texture as its thumbnail.
        /// </summary>
        public static Texture2D DefaultThumbnail { get; set; }
        public AutomationShape Shape;
        public List<AutomationParameter> Parameters;
        public string Owner;
        public AutomationOutputType OutputType;
        public bool CutTerrain;
        public bool Visible;
        public bool Successful;
        public event Action<Texture2D> OnThumbnail = x => { };

        #endregion

        #region ICollectionViewItemData

        public ISelectable Selectable => this;
        public string SelectableName => Name;
        public string SelectableType => "Automation Definition";
        /// <summary>
        /// Underscores become spaces and leading whitespace is dropped, so a Name of "_Site_Wall"
        /// displays as "Site Wall".
        /// </summary>
        public string DisplayName => Name.Replace('_', ' ').TrimStart();

        IThumbnail ICollectionViewItemData.Thumbnail => new SyncThumbnail(DefaultThumbnail);

        #endregion

        #region Public Methods

        public AutomationObjectData CreateInstance()
        {
            var objectData = new AutomationObjectData()
            {
                GeneratorName = Name,
                ModelObjectName = Name,
                JobName = Name,
                Shape = Shape.ToString(),
                Parameters = new Dictionary<string, string>(),
            };

            // A null parameter list yields an instance with an empty dictionary; two parameters
            // with the same Name make Add throw ArgumentException.
            if (Parameters != null)
            {
                foreach (var parameter in Parameters)
                {
                    objectData.Parameters.Add(parameter.Name, parameter.Type.GetDefaultValueString());
                }
            }

            return objectData;
        }

        public bool TryGetParameter(string name, out AutomationParameter parameter)
        {
            // Linear scan that returns the first match, and requires Parameters to be non-null.
            for (int i = 0; i < Parameters.Count; i++)
            {
                parameter = Parameters[i];
                if (parameter.Name == name)
                {
                    return true;
                }
            }

            parameter = null;
            return false;
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            return $"{GetType()}(" +
                $"Name={Name}, " +
                $"{nameof(Shape)}={Shape}, " +
                $"Owner={Owner}, " +
                $"{nameof(OutputType)}={OutputType}, " +
                $"Parameters={Parameters.DeepToString()})";
        }

        #endregion
    }
}
