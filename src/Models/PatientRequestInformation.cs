/*
 * Flat record for one medical service request: its ids, service name and status with a background
 * colour string. It also holds the Hcp's contact details and photo, the request type and who it is
 * for, and patient and Hcp coordinates.
 */
using System;
using static ZenteTo.Models.Enums;

namespace ZenteTo.Models
{
    public class PatientRequestInformation
    {
        public int MedicalServiceRequestId { get; set; }
        public int MedicalHistoryId { get; set; }
        public int FeedBackId { get; set; }
        public string MedicalServiceName { get; set; }
        public MedicalRequestStatus Status { get; set; }
        public string SatusBgColor { get; set; }
        public bool ForwardStatus { get; set; }
        public string HcpUserId { get; set; }
        public string HcpFullName { get; set; }
        public string HcpPhoneNumber { get; set; }
        public string Qualifications { get; set; }
        public string Photo { get; set; }
        public string PhotoPath { get; set; }
        /// <summary>
        /// Unlike the nullable audit dates on other models, DateCreated is a plain DateTime, so if
        /// never set it stays DateTime.MinValue.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public double PatientLongitude { get; set; }
        public double PatientLatitude { get; set; }
        public double HcpLongitude { get; set; }
        public double HcpLatitude { get; set; }
        public MedicalHistoryPatientType RequestType { get; set; }
        public string RequestedForFullName { get; set; }
        public bool IsServiceOnProgress { get; set; }
    }
}
