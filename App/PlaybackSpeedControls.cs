/*
 * Lets the user choose a playback speed from a fixed list, using a dropdown and step-down and
 * step-up buttons. All three controls drive one selected index. A clamp on that index keeps it
 * inside the list, and each accepted change publishes the matching speed and updates the dropdown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlaybackSpeedControls : MonoBehaviour {
    public readonly struct SpeedOption
    {
        public readonly float Speed;
        public readonly string Name;

        public SpeedOption(float speed, string name)
        {
            Speed = speed;
            Name = name;
        }
    }
    
    private readonly EventfulValue<float> SpeedInternal = new EventfulValue<float>(1f);
    /// <summary>
    /// Starts at 3, the 1x entry, which matches the initial speed of 1 above, so the two must be
    /// changed together.
    /// </summary>
    private readonly EventfulValue<int> Index = new EventfulValue<int>(3);

    private readonly SpeedOption[] SpeedOptions = new []
    {
        new SpeedOption(0.25f, "0.25x"),
        new SpeedOption(0.5f, "0.5x"),
        new SpeedOption(0.75f, "0.75x"),
        new SpeedOption(1f, "1x"),
        new SpeedOption(1.5f, "1.5x"),
        new SpeedOption(2f, "2x"),
        new SpeedOption(4f, "4x"),
    };

    public IReadOnlyEventfulValue<float> Speed => SpeedInternal;
    
    [field:SerializeField]
    public Button SpeedDownButton { get; private set; }
    [field:SerializeField]
    public Button SpeedUpButton { get; private set; }
    [field:SerializeField]
    public TMP_Dropdown Dropdown { get; private set; }

    /// <summary>
    /// Fills the dropdown from SpeedOptions in order, so a dropdown index and an array index always
    /// name the same option.
    /// </summary>
    protected virtual void Awake () {
        Dropdown.ClearOptions();
        for (int i = 0; i < SpeedOptions.Length; i++) {
            Dropdown.options.Add(new TMP_Dropdown.OptionData(SpeedOptions[i].Name));
        }
        
        Dropdown.Bind(Index);

        // The buttons only step the index, and the clamp below keeps it in range, so pressing down
        // at 0 proposes -1, which is clamped back to 0.
        SpeedDownButton.onClick.AddListener(() => Index.Value--);
        SpeedUpButton.onClick.AddListener(() => Index.Value++);

        Index.OnValueChanging += ValidateIndex;
        Index.OnValueChangedTo += OnIndexChanged;
    }

    /// <summary>
    /// Runs on OnValueChanging with the proposed index by ref, so the stored index can never fall
    /// outside 0 to 6.
    /// </summary>
    private void ValidateIndex (ref int index) {
        index = Mathf.Clamp(index, 0, SpeedOptions.Length - 1);
    }

    private void OnIndexChanged (int index) {
        var option = SpeedOptions[index];
        SpeedInternal.Value = option.Speed;
        // Writes the index back to the dropdown so that button presses show there too.
        Dropdown.value = index;
    }
}
