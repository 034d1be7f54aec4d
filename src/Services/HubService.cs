using System.Threading.Tasks;

namespace ZenteTo.Services
{
    /// <summary>
    /// Called on logout and before a new sign-in. The app starts no hub connection, so there is
    /// nothing to stop.
    /// </summary>
    public static class HubService
    {
        public static Task StopHub()
        {
            return Task.CompletedTask;
        }
    }
}
