/*
 * Ties a patient to a medical package with activation date, status, user type and payment id.
 */
using System;

namespace ZenteTo.Models
{
    public class UserMedicalPackage : TrackUserSettingOperation
    {
        public int UserMedicalPackageId { get; set; }
        public int PatientId { get; set; }
        public int MedicalPackageId { get; set; }
        /// <summary>
        /// Nullable, so ActivationDate stays null until a date is set.
        /// </summary>
        public DateTime? ActivationDate { get; set; }
        public UserPackageStatus PackageStatus { get; set; }
        public PackageUserType PackageUserType { get; set; }
        public int UserMedicalPackagePaymentId { get; set; }
    }
}
