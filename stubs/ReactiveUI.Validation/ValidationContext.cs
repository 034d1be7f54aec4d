// Stands in for ReactiveUI.Validation's ValidationContext, which a view model creates and holds
// without adding any rule to it.
namespace ReactiveUI.Validation.Contexts
{
    public class ValidationContext
    {
    }
}
