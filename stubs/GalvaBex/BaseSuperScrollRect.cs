// Stand-in for the GalvaBex UI base classes: BaseSuperScrollRect, a ScrollRect whose content holds one cell per
// item of its data provider. The headless stand-in makes every cell (no recycling): a copy of the cell template
// (the content's first child, kept inactive) per item, each set by the provider.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[assembly: StandInAssembly]

namespace GalvaBex.UI
{
    public class BaseSuperScrollRect : ScrollRect
    {
        /// <summary>The cell copied for each item; the content's first child when not set.</summary>
        public GameObject CellTemplate;
        readonly List<GameObject> m_Cells = new List<GameObject>();
        ISuperScrollRectDataProvider m_Provider;

        public ISuperScrollRectDataProvider DataProvider => m_Provider;
        public IReadOnlyList<GameObject> Cells => m_Cells;

        /// <summary>Starts the scroll rect with this provider: the cells are made again for its current count.</summary>
        public void DoAwake(ISuperScrollRectDataProvider provider)
        {
            m_Provider = provider;
            if (content == null)
            {
                var go = new GameObject("Content", typeof(RectTransform));
                go.transform.SetParent(viewRect, false);
                content = (RectTransform)go.transform;
            }
            if (CellTemplate == null && content.childCount > 0) CellTemplate = content.GetChild(0).gameObject;
            if (CellTemplate != null && CellTemplate.transform.parent == content) CellTemplate.SetActive(false);
            foreach (var cell in m_Cells) if (cell != null) Destroy(cell);
            m_Cells.Clear();
            int count = provider.GetCellCount();
            for (int i = 0; i < count; i++)
            {
                var cell = CellTemplate != null ? Instantiate(CellTemplate, content, false) : new GameObject("Cell", typeof(RectTransform));
                if (CellTemplate == null) cell.transform.SetParent(content, false);
                cell.name = "Cell " + i;
                cell.SetActive(true);
                m_Cells.Add(cell);
                provider.SetCell(cell, i);
            }
        }
    }
}
