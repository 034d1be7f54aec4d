namespace ZenteTo.Models
{
    /// <summary>
    /// Payment state. Pending is 0, the state of a payment not yet made: pages test it as 0.
    /// </summary>
    public enum TransactionStatus
    {
        Pending,
        Waiting_For_Approval,
        Approved,
        Disapproved
    }
}
