using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// One ordered imaging study; AttachmentFlag tells whether AttachmentLink holds a file.
    /// </summary>
    public class ImagingOrderInfomation
    {
        public int ImagingRequestId { get; set; }
        public int Count { get; set; }
        public string ImagingName { get; set; }
        public string Remark { get; set; }
        public bool ResultFlag { get; set; }
        public string Result { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? SubmittedDate { get; set; }
        public string AttachmentLink { get; set; }
        public bool AttachmentFlag { get; set; }
    }
}
