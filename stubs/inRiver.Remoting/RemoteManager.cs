/*
 * Stand-in for the inRiver remoting client's entry point. CreateInstance opens the in-memory PIM
 * whose model file is named by the url; the credentials are not checked (no sign-in server is
 * rebuilt), and the username is recorded as the creator and modifier of saved entities.
 */
using inRiver.Remoting.Objects;

namespace inRiver.Remoting
{
    public interface IinRiverManager
    {
        DataService DataService { get; }
        ModelService ModelService { get; }
        UtilityService UtilityService { get; }
    }

    public class RemoteManager : IinRiverManager
    {
        private RemoteManager(PimStore store, string username)
        {
            DataService = new DataService(store, username);
            ModelService = new ModelService(store);
            UtilityService = new UtilityService(store);
        }

        public DataService DataService { get; }
        public ModelService ModelService { get; }
        public UtilityService UtilityService { get; }

        public static RemoteManager CreateInstance(string url, string username, string password, string environment)
        {
            return new RemoteManager(PimStore.For(url), username);
        }
    }
}
