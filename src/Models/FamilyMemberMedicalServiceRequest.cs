using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// A request for a service for one family member of PatientUserId.
    /// </summary>
    public class FamilyMemberMedicalServiceRequest
    {
        public int MedicalServiceId { get; set; }
        public string PatientUserId { get; set; }
        public int FamilyMemberId { get; set; }
        public double PatientLatitude { get; set; }
        public double PatientLongitude { get; set; }
        public MedicalRequestStatus Status { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
