/// <summary>
/// An empty PopUp subclass; all its behaviour comes from PopUp.
/// </summary>
public class ChatNotifPopup : PopUp
{
}
