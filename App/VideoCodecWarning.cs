/*
 * Shows a dismissable popup each time the preferred video codec changes to anything other than the
 * two H264 variants, unless the user has muted it. The mute flag is a static local preference
 * shared by every instance and written by the popup's toggle.
 */
using System;
using FFmpeg.AutoGen;
using static LocalPrefs;

public class VideoCodecWarning : IDisposable
{
    public readonly IPreferences Preferences;
    public static readonly Bool Mute = Bool.Get("VideoCodecWarning.Mute", false);

    public VideoCodecWarning(IPreferences preferences)
    {
        Preferences = preferences;

        Preferences.VideoCodec.OnValueChangedTo += VideoCodec_OnValueChangedTo;
    }

    public void Dispose()
    {
        Preferences.VideoCodec.OnValueChangedTo -= VideoCodec_OnValueChangedTo;
    }

    private void VideoCodec_OnValueChangedTo(FFmpeg.AutoGen.VideoCodec codec)
    {
        // Both H264 variants pass silently, and every other codec shows the popup again each time
        // it is chosen.
        if (codec is VideoCodec.H264 || codec == VideoCodec.H264_10Bit || Mute)
        {
            return;
        }

        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "H265 Codec Support";
        userInputView.AddLabel("H265 is less supported than H264 by Video Players.");
        userInputView.AddToggleField("Don't show this warning again")
            .Set(Mute.Value, (val) => Mute.Value = val);
        userInputView.AddCancelButton("Dismiss", null);

    }
}
