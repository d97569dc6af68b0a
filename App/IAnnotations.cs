/*
 * A string-keyed dictionary of annotations with an Add method and an OnUpdated event paired with
 * InvokeOnUpdated.
 */
using System;

public interface IAnnotations : IEventfulDictionary<string, AnnotationPC>
{
   event Action<AnnotationPC> OnUpdated;
   void Add(AnnotationPC annotation);
   void InvokeOnUpdated(AnnotationPC annotation);
}
