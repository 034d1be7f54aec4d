/*
 * UserPackageInformation groups package rows with one payment and member ids.
 * SingleUserPackageInformation holds one package with its payment, members, and status text,
 * colour and completion flag.
 */
using System.Collections.Generic;

namespace ZenteTo.Models
{
    public class UserPackageInformation
    {
        public List<UserMedicalPackage> UserMedicalPackages { get; set; }
        public UserMedicalPackagePayment UserMedicalPackagePayment { get; set; }
        public List<int> Members { get; set; }
    }
    public class SingleUserPackageInformation
    {
        public PackageInformation MedicalPackage { get; set; }
        public UserMedicalPackagePayment UserMedicalPackagePayment { get; set; }
        public List<int> Members { get; set; }
        public string Status { get; set; }
        public string StatusColor { get; set; }
        public bool IsPaymentCompleted { get; set; }
    }
}
