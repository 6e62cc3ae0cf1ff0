/*
 * Prism event whose string payload the login form takes as the project name.
 */
namespace AdminMonitor.Events
{
    public class LoginInProject : Prism.Events.PubSubEvent<string>
    {

    }
}
