/*
 * Two request ids, a RejectedHCPs string list that is null until assigned, and an assignStatus
 * flag.
 */
using System.Collections.Generic;

namespace ZenteTo.Models
{
    public class RequestInfo
    {
        public int MedicalRequestId{ get; set; }
        public int FamilyMemberRequestId{ get; set; }
        public List<string> RejectedHCPs{ get; set; }
        public bool assignStatus{ get; set; }
    }
}
