/*
 * Holds annotation visibility as an EventfulValue<bool> that starts true, exposed through
 * IAnnotationParameters.
 */
namespace Quanovia.Runtime.Features.Annotations
{
    public interface IAnnotationParameters
    {
        EventfulValue<bool> AnnotationsVisible { get; }
    }
    
    public class AnnotationParameters : IAnnotationParameters
    {
        public EventfulValue<bool> AnnotationsVisible { get; } = new EventfulValue<bool>(true);
    }
}
