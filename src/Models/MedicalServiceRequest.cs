using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// A request for a service at the patient's position, made by RequesterUserId for PatientUserId.
    /// </summary>
    public class MedicalServiceRequest
    {
        public int MedicalServiceId { get; set; }
        public string PatientUserId { get; set; }
        public string RequesterUserId { get; set; }
        public double PatientLatitude { get; set; }
        public double PatientLongitude { get; set; }
        public MedicalRequestStatus Status { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
