/*
 * Pairs one Prescription with a Prescribedfor string.
 */
namespace ZenteTo.Models
{
    public class PrescriptionInfo
    {
        public Prescription Prescription { get; set; }
        public string Prescribedfor { get; set; }
    }
}
