/// <summary>
/// Exposes the stream models as one observable list.
/// </summary>
public interface IStreamModels
{
	EventfulList<StreamModel> Models { get; }
}
