/// <summary>
/// Popup factory binding ICRSLookup to CRSLookupView.
/// </summary>
public class CRSLookupViewFactory : PopupFactory<ICRSLookup, CRSLookupView>
{
}
