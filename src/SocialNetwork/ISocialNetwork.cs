/*
 * Contract for a social network backend. It covers authenticating and logging out, reading the
 * current user and friend lists, and inviting friends. It also covers posting to a wall directly
 * or through a dialog, posting an action with an object, and checking or acquiring permissions.
 * UserUnauthorized and UserChanged report changes in who is signed in. SocialErrorType classifies
 * failures, SocialNetworkPermission names the permissions that can be requested, and
 * UserAvatarUriDelegate builds an avatar URI from a user id and a pixel width and height.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SYDENOR.Common.SocialNetwork
{
    public interface ISocialNetwork
    {
        event Action UserUnauthorized;
        event Action UserChanged;

        Task<SocialNetworkUserInfo> AuthenticateAsync(bool forceLogin = false);
        Task LogoutAsync();
        Task<IReadOnlyList<SocialNetworkFriend>> GetFriends(SocialNetworkFriend.Kind kind);
        /// <summary>
        /// excludedIds lists friend ids to leave out of the returned list.
        /// </summary>
        Task<IReadOnlyList<SocialNetworkFriend>> GetInvitableFriends(string[] excludedIds);
        Task<SocialNetworkUserInfo> GetMe();
        UserAvatarUriDelegate GetUserAvatarUriDelegate { get; }
        string[] GrantedPermissions { get; }
        string Api { get; }

        Task<int> InviteFriendsAsync(ISocialMessage message, IEnumerable<string> requestTokens);
        Task PostToWall(PostToWallMessage message, bool forcePermissionlessMode);
        Task<bool> PostToWallViaDialog(PostToWallMessage message);
        Task<bool> PostOg(string ogAction, Dictionary<string, string> ogObject, string previewParam, bool forcePermissionlessMode);
        Task<bool> AcquirePermission(string source, params SocialNetworkPermission[] permission);
        Task<bool> HasPermission(SocialNetworkPermission permission);
        Task<string> FetchDeferedDeepLinks();
    }

    public enum SocialErrorType
    {
        Cancelled,          // User cancelled an operation, dialog, etc.
        NoPermission,       // Lack of permission
        NoAuth,             // Any cases when user is not authenticated
        UserChanged,        // User changed on authentication
        Unknown,            // All other
    }

    public enum SocialNetworkPermission
    {
        Email,
        Friends,
        Sharing
    }

    public delegate string UserAvatarUriDelegate(string id, int width, int height);
}
