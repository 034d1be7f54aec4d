/*
 * Holds one family member's identity, birth date, address parts and medical notes. ApiServices
 * posts it whole to register or update a member, and GetFamilyMembers reads a collection of it
 * back.
 */
using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// A family member registered under the patient account PatientUserId.
    /// </summary>
    public class FamilyMember
    {
        /// <summary>
        /// Keys the record; RetriveFMMedicalHistories takes this int to fetch the member's medical
        /// histories.
        /// </summary>
        public int FamilyMemberId { get; set; }
        public string PatientUserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        /// <summary>
        /// "+countrycode-number".
        /// </summary>
        public string PhoneNumber { get; set; }
        public string Region { get; set; }
        public string Zone { get; set; }
        public string Woreda { get; set; }
        public string HouseNumber { get; set; }
        public string Allergies { get; set; }
        public string ChronicIllness { get; set; }
        public string Relation { get; set; }
        public string CardNumber { get; set; }
    }
}
