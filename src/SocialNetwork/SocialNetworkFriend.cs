/*
 * Friend record filled from the client's friend lists. Kind chooses which list GetFriends queries,
 * and FacebookSocialNetwork never assigns MySelf.
 */
namespace SYDENOR.Common.SocialNetwork
{
    public class SocialNetworkFriend
    {
        public enum Kind
        {
            InGame,
            All
        }

        public string FullName;
        public string FirstName;
        public string LastName;
        public string Id;
        public bool IsAppUser;
        public string PictureUrl;
        public bool MySelf;
    }
}
