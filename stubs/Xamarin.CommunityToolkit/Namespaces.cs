// Stands in for the Xamarin.CommunityToolkit namespaces that the app imports without using any of
// their members: each namespace only has to exist.
namespace Xamarin.CommunityToolkit.Extensions
{
    static class ExtensionsNamespace
    {
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    static class ObjectModelNamespace
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    static class ViewsNamespace
    {
    }
}

namespace Xamarin.CommunityToolkit.Services
{
    static class ServicesNamespace
    {
    }
}
