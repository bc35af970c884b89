// Stand-in for the Facebook sign-in service (not the real service): an in-memory IFacebook for the example and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Common.Exceptions;
using Facebook.Common.Model;

namespace Facebook.Common
{
    /// <summary>
    /// Serves one user and their friends from memory. Login, permission requests, app requests
    /// and the dialog posts count as native dialogs: DialogOpened is raised before and
    /// DialogClosed after.
    /// </summary>
    public class InMemoryFacebook : IFacebook
    {
        private readonly FacebookUser _user;
        private readonly List<FacebookFriend> _friends;
        private readonly HashSet<string> _grantable;
        private readonly HashSet<string> _granted = new HashSet<string>();
        private readonly string _deferredAppLink;

        /// <param name="grantablePermissions">The permissions the user grants when asked.</param>
        /// <param name="deferredAppLink">The deep link the app was installed through, or null.</param>
        public InMemoryFacebook(FacebookUser user, IEnumerable<FacebookFriend> friends, IEnumerable<string> grantablePermissions, string deferredAppLink = null)
        {
            _user = user;
            _friends = friends.ToList();
            _grantable = new HashSet<string>(grantablePermissions);
            _deferredAppLink = deferredAppLink;
            _user.FriendsInAppCount = _friends.Count(f => f.IsAppUser);
        }

        public event Func<Task> DialogOpened;
        public event Func<Task> DialogClosed;

        /// <summary>Host-side: while true every call throws FacebookNoInternetException.</summary>
        public bool Offline { get; set; }

        /// <summary>Host-side: whether a session is open.</summary>
        public bool IsLoggedIn { get; private set; }

        /// <summary>Host-side: every post made, as its call's arguments by name ("kind" is "wall" or "og").</summary>
        public List<Dictionary<string, string>> Posts { get; } = new List<Dictionary<string, string>>();

        public string[] GrantedPermissions => _granted.ToArray();

        public string Api => "in-memory";

        public Task<FacebookUser> Authenticate(IEnumerable<string> permissions, bool force)
        {
            return Call(false, true, () =>
            {
                IsLoggedIn = true;
                Grant(permissions);
                return _user;
            });
        }

        public Task Logout()
        {
            return Call(false, false, () => IsLoggedIn = false);
        }

        public Task<FacebookUser> GetMe()
        {
            return Call(true, false, () => _user);
        }

        public Task<int> SendAppRequest(string title, string message, IEnumerable<string> requestTokens)
        {
            return Call(true, true, () => requestTokens.Count());
        }

        public Task<IEnumerable<FacebookFriend>> GetFriends()
        {
            return Call(true, false, () => _friends.Where(f => f.IsAppUser).ToList().AsEnumerable());
        }

        public Task<IEnumerable<FacebookFriend>> GetInvitableFriends(IEnumerable<string> excludedIds)
        {
            return Call(true, false, () =>
            {
                var excluded = new HashSet<string>(excludedIds);
                return _friends.Where(f => !f.IsAppUser && !excluded.Contains(f.Id)).ToList().AsEnumerable();
            });
        }

        public Task PostToWall(string title, string caption, string description, string pictureUrl, string linkUrl, string action)
        {
            return Call(true, false, () => RecordWallPost(null, title, caption, description, pictureUrl, linkUrl, action));
        }

        public Task<bool> PostToWallViaDialog(string userId, string title, string caption, string description, string pictureUrl, string linkUrl, string action)
        {
            return Call(true, true, () => RecordWallPost(userId, title, caption, description, pictureUrl, linkUrl, action));
        }

        public Task PostOg(string ogAction, Dictionary<string, string> ogObject, string previewParam)
        {
            return Call(true, false, () => RecordOgPost(ogAction, ogObject, previewParam));
        }

        public Task<bool> PostOgViaDialog(string ogAction, Dictionary<string, string> ogObject, string previewParam)
        {
            return Call(true, true, () => RecordOgPost(ogAction, ogObject, previewParam));
        }

        public Task<HashSet<string>> RequestNewPermissions(IEnumerable<string> permissions)
        {
            return Call(true, true, () =>
            {
                Grant(permissions);
                return new HashSet<string>(_granted);
            });
        }

        public Task<bool> HasPermission(string permission)
        {
            return Call(true, false, () => _granted.Contains(permission));
        }

        public Task<string> FetchDeferredAppLinkData()
        {
            return Call(false, false, () => _deferredAppLink);
        }

        private void Grant(IEnumerable<string> permissions)
        {
            _granted.UnionWith(permissions.Where(_grantable.Contains));
        }

        private bool RecordWallPost(string userId, string title, string caption, string description, string pictureUrl, string linkUrl, string action)
        {
            Posts.Add(new Dictionary<string, string>
            {
                { "kind", "wall" }, { "userId", userId }, { "title", title }, { "caption", caption },
                { "description", description }, { "pictureUrl", pictureUrl }, { "linkUrl", linkUrl }, { "action", action }
            });
            return true;
        }

        private bool RecordOgPost(string ogAction, Dictionary<string, string> ogObject, string previewParam)
        {
            var post = new Dictionary<string, string>(ogObject ?? new Dictionary<string, string>()) { ["kind"] = "og", ["ogAction"] = ogAction, ["previewParam"] = previewParam };
            Posts.Add(post);
            return true;
        }

        private async Task<T> Call<T>(bool needsSession, bool isDialog, Func<T> body)
        {
            if (Offline)
            {
                throw new FacebookNoInternetException("No internet connection.");
            }
            if (needsSession && !IsLoggedIn)
            {
                throw new FacebookUnauthorizedCallException("No user is logged in.");
            }
            if (!isDialog)
            {
                return body();
            }

            await Raise(DialogOpened);
            try
            {
                return body();
            }
            finally
            {
                await Raise(DialogClosed);
            }
        }

        private static async Task Raise(Func<Task> handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Func<Task> handler in handlers.GetInvocationList())
            {
                await handler();
            }
        }
    }
}
