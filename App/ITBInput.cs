/// <summary>
/// Input that can turn its error state on or off and set the error message.
/// </summary>
public interface ITBInput
{
	void EnableError(bool isEnabled);
	void SetErrorMessage(string message);
}
