/// <summary>
/// A plain holder of a server address, its ip and port.
/// </summary>
public class Game2
{
    public string ip;

    public int port;
}
