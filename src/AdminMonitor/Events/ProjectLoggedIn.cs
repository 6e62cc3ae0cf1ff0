/*
 * Prism event carrying the Session published after a successful project login.
 */
namespace AdminMonitor.Events
{
    public class ProjectLoggedIn : Prism.Events.PubSubEvent<CarabiServerAPI.Session>
    {

    }
}
