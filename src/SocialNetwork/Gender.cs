/*
 * Genders with fixed numbers, so a cast to int gives 2, 1 and 0 whatever the member order.
 */
namespace SYDENOR.Common.SocialNetwork
{
    public enum Gender
    {
        Male = 2,
        Female = 1,
        Other = 0
    }
}
