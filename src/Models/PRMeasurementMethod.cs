/*
 * Declares the PRMeasurementMethod enum, which has no named members.
 */
namespace ZenteTo.Models
{
    public enum PRMeasurementMethod
    {
    }
}
