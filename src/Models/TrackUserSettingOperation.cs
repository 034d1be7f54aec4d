/*
 * Base for the audited models: nullable created and modified times, plus CreatedBy and ModifiedBy
 * strings.
 */
using System;

namespace ZenteTo.Models
{
    public class TrackUserSettingOperation
    {
        public DateTime? DateCreated { get; set; }
        public DateTime? LastModified { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
    }
}
