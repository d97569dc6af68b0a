/*
 * Exposes a settable visuals handler that hides, shows or fades project models.
 */
using Zenject;

namespace Lorsania.Unity
{
    public interface IHierarchyController
    {
        IBimVisualsHandler BimModelLinker {get; set;}
        
    }
}
