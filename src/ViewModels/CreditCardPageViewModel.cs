namespace ZenteTo.ViewModels
{
    /// <summary>
    /// The card payment page's billing country: the same country choice as registration, starting on
    /// Ethiopia, replaced from the popup that ShowPopupCommand opens.
    /// </summary>
    public class CreditCardPageViewModel : RegistrationViewModel
    {
    }
}
