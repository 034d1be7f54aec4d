/*
 * Names three medical request states, numbered 0 to 2 in declared order.
 */
namespace ZenteTo.Models
{
    public enum MedicalRequestStatus
    {
        Pending,
        Accepted,
        Completed
    }
}
