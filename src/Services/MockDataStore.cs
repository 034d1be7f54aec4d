namespace ZenteTo.Services
{
    /// <summary>
    /// Registered with DependencyService at sign-in; nothing resolves it.
    /// </summary>
    public class MockDataStore
    {
    }
}
