/*
 * Names four payment methods, numbered 0 to 3 in declared order.
 */
namespace ZenteTo.Models
{
    public enum PaymentMethod
    {
        Bank_Payment,
        CARD_PAYMENT,
        CBEBirr,
        Stripe
    }
}
