/// <summary>
/// Holds the Facebook Graph picture URL, where {0} takes the user id.
/// </summary>
public class Constants
{
    public const string FacebookPictureURL = "https://graph.facebook.com/{0}/picture?type=square";
}
