// Stands in for the Rg.Plugins.Popup.Extensions namespace, which the app imports without using
// any of its members.
namespace Rg.Plugins.Popup.Extensions
{
    static class NavigationExtensions
    {
    }
}
