/*
 * Makes a TextMeshPro text open the URL in its single link tag when clicked. Awake extracts the
 * link once and strips its quotes. A click opens the link only if it parses as an absolute http or
 * https URI.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class EsriLinkText : MonoBehaviour, IPointerClickHandler
{
    private TextMeshProUGUI _currentText;
    private string _link;
    /// <summary>
    /// Lazily captures everything between "&lt;link=" and the first "&gt;", with surrounding
    /// whitespace excluded; a quoted value keeps its quotes inside the group.
    /// </summary>
    private readonly Regex _regex = new("<link=\\s*(.+?)\\s*>");
    //<link="http://www.example.com">Link text</link>;
    const string RegexLink = "<link=\\s*(.+?)\\s*>";

    void Awake()
    {
        _currentText = GetComponent<TextMeshProUGUI>();
        var matches = _regex.Matches(_currentText.text);
        // With zero links or more than one, _link stays null and clicks do nothing.
        if (matches.Count == 1)
        {
            _link = matches[0].Groups[1].Value.Trim('"');
        }
        else Log.Warning("Esri Attribution Link Missing");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(_link.IsNullOrEmpty()) return;
        // Only absolute http or https links are opened; surrounding quotes are removed in Awake.
        if(Uri.TryCreate(_link, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            LinkOpener.OpenURL(_link);
        }
    }
}
