/*
 * Holds a signed-in user's profile and builds avatar URIs through a delegate given at
 * construction, so the URI format stays with the network that created the object.
 */
using Monosyne;

namespace SYDENOR.Common.SocialNetwork
{
    public class SocialNetworkUserInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Id { get; set; }
        public string AccessToken { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public int GameFriendsCount { get; set; }
        public string[] LikedPages { get; set; }
        public Gender Gender { get; set; }

        private readonly UserAvatarUriDelegate _avatarUriFunc;

        public SocialNetworkUserInfo(UserAvatarUriDelegate avatarUriFunc)
        {
            _avatarUriFunc = avatarUriFunc;
        }

        // Assuming 'Id' was properly initialized
        public string GetAvatarUri(Size size)
        {
            return _avatarUriFunc(Id, size.Width, size.Height);
        }
    }
}
