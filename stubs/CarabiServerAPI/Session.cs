// Stand-in for the maker's server API (CarabiServerAPI.Session): only the members this program calls.
namespace CarabiServerAPI
{
    /// <summary>
    /// A sign-in to a project; the server gives it its alias when the sign-in succeeds.
    /// </summary>
    public class Session
    {
        public string login { get; set; }
        public string passwordEncoded { get; set; }
        public string projectName { get; set; }
        public string address { get; set; }
        public string SessionAlias { get; set; }
    }
}
