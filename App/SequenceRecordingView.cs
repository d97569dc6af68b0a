/*
 * Popup view showing export progress through a slider, a percentage label and a remaining-time
 * label, with a cancel button whose clicks raise OnCancel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

public class SequenceRecordingView : MonoBehaviour, ISequenceRecordingView
{
   [field: SerializeField]
   public PopupContent PopupContent { get; private set; }

   [field: Header("Labels")]
   [field: SerializeField]
   public TMP_Text HeaderLabel { get; private set; }
   [field: SerializeField]
   public TMP_Text ProgressLabel { get; private set; }
   [field: SerializeField]
   public TMP_Text EstimateLabel { get; private set; }

   [field: Header("Buttons")]
   [field: SerializeField]
   public Button CancelButton { get; private set; }

   [field: Header("Slider")]
   [field: SerializeField]
   public Slider ProgressSlider { get; private set; }

   /// <summary>
   /// Starts with an empty delegate so Invoke works with no subscribers.
   /// </summary>
   public event Action OnCancel = delegate { };

   protected void Awake()
   {
      SetListeners();
   }

   private void SetListeners()
   {
      CancelButton.onClick.SetListener(() => OnCancel.Invoke());
   }

   public void SetHeader(string sequenceName)
   {
      HeaderLabel.text = sequenceName;
   }

   public void SetProgress(float percentage, TimeSpan remainingTime)
   {
      // Clamped first, so 123.456 shows as 100.00% and the slider value stays within 0–100.
      percentage = Mathf.Clamp(percentage, 0f, 100f);

      ProgressSlider.SetValueWithoutNotify(percentage);
      ProgressLabel.text = $"{percentage:f2}%";

      // A zero TimeSpan means no estimate yet; otherwise 1:02:03 renders as "1h 2m 3s Remaining".
      EstimateLabel.text = remainingTime == default
         ? "??? Remaining"
         : $"{remainingTime:h'h 'm'm 's's'} Remaining";
   }
}
