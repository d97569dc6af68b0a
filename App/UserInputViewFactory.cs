/// <summary>
/// Specialises PopupFactory with IUserInputView as the interface and UserInputView as the concrete
/// view type.
/// </summary>
public class UserInputViewFactory : PopupFactory<IUserInputView, UserInputView> { }
