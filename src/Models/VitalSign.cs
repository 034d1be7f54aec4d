/*
 * One vital-sign reading for a medical history: pulse, respiration, temperature, height, weight,
 * BMI, blood pressure and oxygen saturation, with an optional date.
 */
using System;

namespace ZenteTo.Models
{
    public class VitalSign : TrackUserSettingOperation
    {
        public int VitalSignId { get; set; }
        public double PulseRate { get; set; }
        public bool IsPRRegular { get; set; }
        /// <summary>
        /// The measurement-method enums are nullable, so an unrecorded method stays null.
        /// </summary>
        public PRMeasurementMethod? PRType { get; set; }
        public double RespiratoryRate { get; set; }
        public bool IsRRRegular { get; set; }
        public double Temprature { get; set; }
        public TempratureMeasurementMethod? TempratureMeasurementMethod { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        /// <summary>
        /// BMI is stored as given, not computed from Height and Weight here.
        /// </summary>
        public double BMI { get; set; }
        /// <summary>
        /// Blood pressure is kept as one free-text string, not as two numbers.
        /// </summary>
        public string BloodPressure { get; set; }
        public BloodPressurePosture? BloodPressurePosture { get; set; }
        public decimal BloodOxygenSaturation { get; set; }
        public int MedicalHistoryId { get; set; }
        public DateTime? Date { get; set; }
    }
}
