// Stand-in for the Facebook.Common SDK wrapper (it cannot be had): the interface, models and exceptions.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Common.Model;

namespace Facebook.Common
{
    public interface IFacebook
    {
        /// <summary>Raised before a native dialog shows; DialogClosed always follows.</summary>
        event Func<Task> DialogOpened;
        event Func<Task> DialogClosed;

        string[] GrantedPermissions { get; }
        string Api { get; }

        Task<FacebookUser> Authenticate(IEnumerable<string> permissions, bool force);
        Task Logout();
        Task<FacebookUser> GetMe();
        /// <summary>Returns the number of requests sent.</summary>
        Task<int> SendAppRequest(string title, string message, IEnumerable<string> requestTokens);
        /// <summary>Friends who use the app.</summary>
        Task<IEnumerable<FacebookFriend>> GetFriends();
        /// <summary>Friends who do not use the app yet, without the excluded ids.</summary>
        Task<IEnumerable<FacebookFriend>> GetInvitableFriends(IEnumerable<string> excludedIds);
        Task PostToWall(string title, string caption, string description, string pictureUrl, string linkUrl, string action);
        /// <summary>True when the user posted.</summary>
        Task<bool> PostToWallViaDialog(string userId, string title, string caption, string description, string pictureUrl, string linkUrl, string action);
        Task PostOg(string ogAction, Dictionary<string, string> ogObject, string previewParam);
        Task<bool> PostOgViaDialog(string ogAction, Dictionary<string, string> ogObject, string previewParam);
        /// <summary>Returns every permission granted so far.</summary>
        Task<HashSet<string>> RequestNewPermissions(IEnumerable<string> permissions);
        Task<bool> HasPermission(string permission);
        /// <summary>The deep link the app was installed through, or null.</summary>
        Task<string> FetchDeferredAppLinkData();
    }
}

namespace Facebook.Common.Model
{
    public enum Gender
    {
        Male,
        Female,
        Other
    }

    public class FacebookUser
    {
        public string AccessToken { get; set; }
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Email { get; set; }
        public string[] LikedPages { get; set; }
        public int FriendsInAppCount { get; set; }
        public Gender Gender { get; set; }
    }

    public class FacebookFriend
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string PictureUrl { get; set; }
        public bool IsAppUser { get; set; }
    }
}

namespace Facebook.Common.Exceptions
{
    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public class FacebookNoInternetException : FacebookException
    {
        public FacebookNoInternetException(string message) : base(message)
        {
        }
    }

    public class FacebookNoPermissionException : FacebookException
    {
        public FacebookNoPermissionException(string message) : base(message)
        {
        }
    }

    public class FacebookUserChangedException : FacebookException
    {
        public FacebookUserChangedException(string message) : base(message)
        {
        }
    }

    public class FacebookUnauthorizedCallException : FacebookException
    {
        public FacebookUnauthorizedCallException(string message) : base(message)
        {
        }
    }

    public class FacebookUserCancelledException : FacebookException
    {
        public FacebookUserCancelledException(string message) : base(message)
        {
        }
    }
}
