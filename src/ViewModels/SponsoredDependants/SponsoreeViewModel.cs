namespace ZenteTo.ViewModels.SponsoredDependants
{
    /// <summary>
    /// The view model a sponsoree's edit page is bound to.
    /// </summary>
    public class SponsoreeViewModel : BaseViewModel
    {
    }
}
