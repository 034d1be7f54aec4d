/*
 * Declares the BloodPressurePosture enum, which has no named members.
 */
namespace ZenteTo.Models
{
    public enum BloodPressurePosture
    {
    }
}
