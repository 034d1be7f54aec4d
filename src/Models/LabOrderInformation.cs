using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// One ordered laboratory test; ResultFlag tells whether a result has come in.
    /// </summary>
    public class LabOrderInformation
    {
        public int LaboratoryRequestId { get; set; }
        public int Count { get; set; }
        public string LabName { get; set; }
        public string Remark { get; set; }
        public bool ResultFlag { get; set; }
        public string Result { get; set; }
        public string ReferenceRange { get; set; }
        public string Unit { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? SubmittedDate { get; set; }
    }
}
