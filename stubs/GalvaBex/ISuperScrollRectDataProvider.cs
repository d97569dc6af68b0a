// Stand-in for the GalvaBex UI base classes: the data source of a SuperScrollRect.
using UnityEngine;

namespace GalvaBex.UI
{
    public interface ISuperScrollRectDataProvider
    {
        int GetCellCount();
        void SetCell(GameObject cell, int index);
    }
}
