/// <summary>
/// Toggle whose state is set with or without notifying listeners, plus a label setter.
/// </summary>
public interface ITBToggle
{
	void SetIsOnForceNotify(bool value);
	void SetIsOnWithoutNotify(bool value);
	void SetLabel(string label);
}
