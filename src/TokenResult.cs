/// <summary>
/// Holds a result, a token and an API URL as settable strings.
/// </summary>
public class TokenResult
{
    public string result { get; set; }
    public string token { get; set; }
    public string apiUrl { get; set; }
}
