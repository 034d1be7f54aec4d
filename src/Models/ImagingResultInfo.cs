using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// An imaging result with its order and the imaging centre; provider names where it came from.
    /// </summary>
    public class ImagingResultInfo
    {
        public ImagingOrder ImagingOrder { get; set; }
        public ImageOrderRequest ImageOrderRequest { get; set; }
        public string PatientFullName { get; set; }
        public string AttachmentLink { get; set; }
        public bool ResultFlag { get; set; }
        public string provider { get; set; }
    }
    /// <summary>
    /// The imaging study as offered; Logo is a server path.
    /// </summary>
    public class ImagingOrder
    {
        public string Name { get; set; }
        public string Logo { get; set; }
    }
    public class ImageOrderRequest
    {
        public string Result { get; set; }
        public DateTime? Date { get; set; }
    }
}
