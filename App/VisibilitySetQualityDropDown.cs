/*
 * Dropdown for choosing a VisibilitySetQuality, with all behaviour inherited from EnumDropdown.
 */
using VALVIDEX.Controller;

public class VisibilitySetQualityDropDown : EnumDropdown<VisibilitySetQuality>
{
    
}
