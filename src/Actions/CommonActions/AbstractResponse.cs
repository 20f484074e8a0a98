/*
 * Carries a status code and a status message, both as strings.
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public class AbstractResponse
    {
        public string StatusCode { get; set; }
        public string StatusMessage { get; set; }
    }
}
