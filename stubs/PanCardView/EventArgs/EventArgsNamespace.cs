// Stands in for the PanCardView.EventArgs namespace, which the app imports without using any of its
// members.
namespace PanCardView.EventArgs
{
    static class EventArgsNamespace
    {
    }
}
