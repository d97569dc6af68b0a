using UnityEngine;
using System;

/// <summary>
/// Some JIT (sometimes very hacky) data such as the ArView currently being edited
/// , consider it a last minute global.
/// </summary>
public interface IActiveArView : IEventfulValue<ArView>
{
   event System.Action OnEditorClosed;
   event Action OnCreateNewView;
   event Action<ArView> OnEditNewView;

   ArView OriginalArView { get; set; }
   EventfulList<VisibilitySet> CurrentVisibilitySets { get; }
   EventfulValue<ProjectFilterMode> CurrentFilterMode { get; }
   EventfulValue<float> CurrentFilterModeValue { get; }
   EventfulValue<VisibilitySetQuality> CurrentFilterModeValueQuality { get; }
   EventfulValue<bool> HasDateRange { get; }
   EventfulValue<DateTime> StartDate { get; }
   EventfulValue<DateTime> EndDate { get; }

   /// <summary>
   /// Compares the edited value against OriginalArView. Call SetOriginalView after a save so the
   /// two match again.
   /// </summary>
   bool MatchesOriginal();
   void SetOriginalView();
   void CreateNewView();
   void EditNewView(ArView view);
   void OnEditorViewClosed();

  
}
