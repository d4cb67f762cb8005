/// <summary>
/// The error shown when a login is refused for a wrong password.
/// </summary>
public class PopupPasswordError : PopupError
{
}
