/*
 * Names two package user kinds: Patient is 0 and FamilyMember is 1.
 */
namespace ZenteTo.Models
{
    public enum PackageUserType
    {
        Patient,
        FamilyMember
    }
}
