/// <summary>
/// Binds the generic popup factory to ISequenceRecordingView and SequenceRecordingView, adding
/// nothing.
/// </summary>
public class SequenceRecordingViewFactory
   : PopupFactory<ISequenceRecordingView, SequenceRecordingView>
{
}
