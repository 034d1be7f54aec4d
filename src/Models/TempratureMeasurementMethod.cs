/*
 * Declares the TempratureMeasurementMethod enum, which has no named members.
 */
namespace ZenteTo.Models
{
    public enum TempratureMeasurementMethod
    {
    }
}
