namespace GameMetricsApi {
/// <summary>An HTTP proxy; username and password may be null.</summary>
public class ProxyInfo {
    public readonly string url;
    public readonly string username;
    public readonly string password;

    public ProxyInfo(string url, string username, string password) {
        this.url = url;
        this.username = username;
        this.password = password;
    }
}
}
