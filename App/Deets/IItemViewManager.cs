/*
 * Supplies field view prefabs and may filter an item's fields; the default passes all through.
 */
using System.Collections.Generic;

namespace Deets
{
    public interface IItemViewManager
    {
        FieldViewList FieldViewList { get; }
        
        IEnumerator<EventfulField> Filter(IEnumerator<EventfulField> fields) => fields;
    }
}
