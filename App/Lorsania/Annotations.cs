/*
 * A dictionary of annotations keyed by guid, with an added OnUpdated event for changes to an entry
 * already in it.
 */
using System;

namespace Lorsania
{
    public class Annotations : EventfulDictionary<string, AnnotationPC>, IAnnotations
    {
        /// <summary>
        /// The key always comes from the annotation's own guid.
        /// </summary>
        public void Add(AnnotationPC annotation)
        {
            base.Add(annotation.guid, annotation);
        }

        public event Action<AnnotationPC> OnUpdated = (_) => { };
        public void InvokeOnUpdated(AnnotationPC annotation) => OnUpdated(annotation);
    }
}
