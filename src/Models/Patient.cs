/*
 * Holds a patient's identity, address parts, medical notes and the sponsor and dependant flags.
 * ApiServices fetches it by user id or patient id and posts it back whole to update it.
 */
using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// The patient record of an account; AdditionalContactId is null until extra phone numbers are saved.
    /// </summary>
    public class Patient
    {
        public int PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string Country { get; set; }
        public string CardNumber { get; set; }
        public string Image { get; set; }
        public string Region { get; set; }
        public string Zone { get; set; }
        public string Woreda { get; set; }
        public string HouseNumber { get; set; }
        public string Allergies { get; set; }
        public string ChronicIllness { get; set; }
        /// <summary>
        /// While null, there is no contact id to look up. Once set, its text form is the
        /// additionalContactId that GetAllAdditionalInfoAsync and UpdateAditionalInfo take.
        /// </summary>
        public int? AdditionalContactId { get; set; }
        public bool IsDependant { get; set; }
        public bool IsSponser { get; set; }
    }
}
