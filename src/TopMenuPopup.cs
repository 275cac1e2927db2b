/// <summary>
/// Adds no members, so it behaves exactly as its PopUp base.
/// </summary>
public class TopMenuPopup : PopUp
{
}
