/*
 * Names five transaction kinds, from Deposit as 0 to Service_Payment as 4.
 */
namespace ZenteTo.Models
{
    public enum TransactionType
    {
        Deposit,
        Withdraw,
        Transfer,
        Subscription_Payment,
        Service_Payment
    }
}
