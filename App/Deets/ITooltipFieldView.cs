/*
 * Tooltip view with header and description text components and a description box GameObject whose
 * active state is exposed; Set takes header and description strings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Deets
{
    public interface ITooltipFieldView : IComponent, IHasTransform
    {
        TMP_Text Description { get; }
        GameObject DescriptionBox { get; }
        bool DescriptionBoxIsActive { get; }
        TMP_Text Header { get; }
        ITooltipFieldView Set(string header, string description);
    }
}
