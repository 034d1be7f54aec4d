namespace ZenteTo.Models
{
    /// <summary>
    /// Holds the enums that are written qualified as Enums.X or imported with a static using.
    /// </summary>
    public static class Enums
    {
        public enum MedicalHistoryPatientType
        {
        }
    }
}
