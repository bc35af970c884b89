/*
 * Adapts an IFacebook client to ISocialNetwork. Most public calls run the client operation through
 * WrapException, which retries lost-connection failures and turns Facebook exceptions into
 * SocialNetworkException carrying a SocialErrorType. Authorization and user-change errors also
 * notify the shared SocialNetworkUnauthorizedHandler and raise UserUnauthorized or UserChanged.
 * Client results are mapped into SocialNetworkUserInfo and SocialNetworkFriend objects, and
 * permissions are translated between SocialNetworkPermission values and Facebook permission
 * strings. While a Facebook dialog is open the game is paused and touch input is disabled. Dispose
 * detaches those dialog handlers, and LogEvent sends errors and permission steps to the event
 * stream without letting a send failure escape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Common;
using Facebook.Common.Exceptions;
using Facebook.Common.Model;
using Monosyne;
using SYDENOR.Common.EventStreaming;
using SYDENOR.Common.Logging;
using XLog;

namespace SYDENOR.Common.SocialNetwork
{
    public class FacebookSocialNetwork : ISocialNetwork, IDisposable
    {
        private readonly IFacebook _facebook;
        private readonly Game _game;
        private readonly SocialNetworkUnauthorizedHandler _unauthorizedHandler;
        private readonly IEventStreaming _eventStreaming;

        /// <summary>
        /// Requested by a non-forced AuthenticateAsync; a forced login instead asks again for only
        /// the permissions already granted.
        /// </summary>
        private static readonly string[] AllPermissions = {"publish_actions", "user_friends", "email", "public_profile"};

        public FacebookSocialNetwork(IFacebook facebook, Game game, SocialNetworkUnauthorizedHandler unauthorizedHandler, IEventStreaming eventStreaming)
        {
            _facebook = facebook;
            _game = game;
            _unauthorizedHandler = unauthorizedHandler;
            _eventStreaming = eventStreaming;

            // These subscriptions give the client a reference to this instance until Dispose
            // removes them.
            _facebook.DialogOpened += FacebookOnDialogOpened;
            _facebook.DialogClosed += FacebookOnDialogClosed;
        }

        /// <summary>
        /// Reverses FacebookOnDialogOpened. The method is async but never awaits, so it completes
        /// synchronously.
        /// </summary>
        private async Task FacebookOnDialogClosed()
        {
            _game.Platform.TouchPanel.IsEnabled = true;
            _game.Resume();
        }

        /// <summary>
        /// Blocks touch input and pauses the game for as long as a Facebook dialog covers the
        /// screen.
        /// </summary>
        private async Task FacebookOnDialogOpened()
        {
            _game.Platform.TouchPanel.IsEnabled = false;
            _game.Pause();
        }

        /// <summary>
        /// Every SocialNetworkUserInfo built here receives this delegate, so its GetAvatarUri
        /// produces Graph picture URIs.
        /// </summary>
        public UserAvatarUriDelegate GetUserAvatarUriDelegate { get { return GetUserAvatarUri; } }
        public string[] GrantedPermissions { get { return _facebook.GrantedPermissions; } }
        public string Api { get { return _facebook.Api; } }

        public event Action UserUnauthorized;
        public event Action UserChanged;

        /// <summary>
        /// With forceLogin, authenticates with the currently granted permissions and passes true as
        /// the client's second argument; otherwise it requests AllPermissions with false. Both
        /// paths allow two attempts on a lost connection and report errors under the source "login
        /// screen".
        /// </summary>
        public Task<SocialNetworkUserInfo> AuthenticateAsync(bool forceLogin = false)
        {
            if (forceLogin)
            {
                return
                    WrapException<SocialNetworkUserInfo>(
                        async () =>
                        {
                            var fbUser = await _facebook.Authenticate(_facebook.GrantedPermissions, true);
                            return CreateSocialUser(fbUser);
                        }, "login screen", 2);
            }

            return
                WrapException<SocialNetworkUserInfo>(
                    async () =>
                    {
                        var fbUser = await _facebook.Authenticate(AllPermissions, false);
                        return CreateSocialUser(fbUser);
                    }, "login screen", 2);
        }

        /// <summary>
        /// GameFriendsCount is the in-app friends count, as in GetMe.
        /// </summary>
        private SocialNetworkUserInfo CreateSocialUser(FacebookUser facebookUser)
        {
            // ConvertGender throws NotSupportedException for a value other than Male, Female or
            // Other. That is not a FacebookException, so it leaves WrapExceptionInternal unwrapped
            // and without retry.
            return new SocialNetworkUserInfo(GetUserAvatarUriDelegate)
            {
                AccessToken = facebookUser.AccessToken,
                Id = facebookUser.Id,
                FirstName = facebookUser.FirstName,
                LastName = facebookUser.LastName,
                Country = facebookUser.Country,
                City = facebookUser.City,
                Email = facebookUser.Email,
                LikedPages = facebookUser.LikedPages,
                GameFriendsCount = facebookUser.FriendsInAppCount,
                Gender = ConvertGender(facebookUser.Gender)
            };
        }
            
        public Task LogoutAsync()
        {
            // Uses the non-generic WrapException, which adapts the task to a Unit result so it
            // shares the same retry loop.
            return WrapException(() => _facebook.Logout(), "logout", 2);
        }

        public Task<int> InviteFriendsAsync(ISocialMessage message, IEnumerable<string> requestTokens)
        {
            // Returns the integer from SendAppRequest unchanged, with two attempts on a lost
            // connection.
            return WrapException<int>(() => _facebook.SendAppRequest(message.Title, message.Message, requestTokens), "apprequests", 2);
        }

        public Task<IReadOnlyList<SocialNetworkFriend>> GetFriends(SocialNetworkFriend.Kind kind)
        {
            return
                WrapException<IReadOnlyList<SocialNetworkFriend>>(
                    async () =>
                    {
                        // Kind.All queries invitable friends with nothing excluded, and InGame
                        // queries the plain friends list. Both lists are mapped field by field,
                        // and MySelf stays false.
                        var fbFriends =
                            SocialNetworkFriend.Kind.All == kind ? await _facebook.GetInvitableFriends(Enumerable.Empty<string>())
                                                                 : await _facebook.GetFriends();

                        // ToList runs the projection once, so enumerating the returned read-only
                        // list does not create new friend objects.
                        return new ReadOnlyCollection<SocialNetworkFriend>(fbFriends.Select(f =>
                            new SocialNetworkFriend
                            {
                                Id = f.Id,
                                FirstName = f.FirstName,
                                LastName = f.LastName,
                                FullName = f.FullName,
                                IsAppUser = f.IsAppUser,
                                PictureUrl = f.PictureUrl
                            }).ToList());
                    }, "friends", 2);
        }

        public Task<IReadOnlyList<SocialNetworkFriend>> GetInvitableFriends(string[] excludedIds)
        {
            return
                WrapException<IReadOnlyList<SocialNetworkFriend>>(
                    async () =>
                    {
                        // excludedIds goes to the client unchanged; the mapping is the same as in
                        // GetFriends.
                        var fbFriends = await _facebook.GetInvitableFriends(excludedIds);

                        return new ReadOnlyCollection<SocialNetworkFriend>(fbFriends.Select(f =>
                            new SocialNetworkFriend
                            {
                                Id = f.Id,
                                FirstName = f.FirstName,
                                LastName = f.LastName,
                                FullName = f.FullName,
                                IsAppUser = f.IsAppUser,
                                PictureUrl = f.PictureUrl
                            }).ToList());
                    }, "friends", 2);
        }

        public Task PostToWall(PostToWallMessage message, bool forcePermissionlessMode)
        {
            return WrapException(() =>
            {
                // Without forcePermissionlessMode the post goes straight through the API. With it,
                // a dialog is used instead, and its bool result is discarded by the non-generic
                // wrapper.
                if (!forcePermissionlessMode)
                {
                    return _facebook.PostToWall(message.Title, message.Caption, message.Description, message.PictureUrl, message.LinkUrl, message.Action);
                }
                return _facebook.PostToWallViaDialog(message.UserId, message.Title, message.Caption, message.Description, message.PictureUrl, message.LinkUrl, message.Action);
            }, "share", 2);
        }

        public Task<bool> PostToWallViaDialog(PostToWallMessage message)
        {
            return WrapException(() => _facebook.PostToWallViaDialog(message.UserId, message.Title, message.Caption, message.Description, message.PictureUrl, message.LinkUrl, message.Action), "share", 2);
        }

        /// <summary>
        /// The dialog path returns the client's bool. The direct path returns true whenever PostOg
        /// completes, because its failures surface as exceptions.
        /// </summary>
        public async Task<bool> PostOg(string ogAction, Dictionary<string, string> ogStoryParams, string previewParam, bool forcePermissionlessMode)
        {
            if (forcePermissionlessMode)
            {
                return await WrapException(() => _facebook.PostOgViaDialog(ogAction, ogStoryParams, previewParam), "share", 2);
            }
            await WrapException(() => _facebook.PostOg(ogAction, ogStoryParams, previewParam), "share", 2);
            return true;
        }

        /// <summary>
        /// Returns true only when the granted set contains every translated permission. A value
        /// outside Friends, Email and Sharing has no Facebook string and is dropped, so it affects
        /// neither the request nor the result; an empty translation yields true. Any
        /// SocialNetworkException, including a cancellation, becomes false, but the NoAuth and
        /// UserChanged side effects in WrapExceptionInternal still run first.
        /// </summary>
        public async Task<bool> AcquirePermission(string source, params SocialNetworkPermission[] requestedPermissions)
        {
            try
            {
                Log.Info(LogCategory.Social, $"Aquiring permissions: {string.Join(",", requestedPermissions)}");
                var requestedFbPermissions = SocialToFacebookPermission(requestedPermissions);
                return await
                    WrapException(async () =>
                        {
                            HashSet<string> granted;
                            try
                            {
                                granted = await _facebook.RequestNewPermissions(requestedFbPermissions);
                                granted.IsSupersetOf(requestedFbPermissions);
                            }
                            catch (Exception e)
                            {
                                // Rethrows after logging so that WrapExceptionInternal can still
                                // classify and wrap the failure.
                                Log.Error(LogCategory.Social, $"Unable to request new permissions {string.Join(",", requestedFbPermissions)}", e);
                                throw;
                            }
                            return granted.IsSupersetOf(requestedFbPermissions);
                        }, "permissions", 2);
            }
            catch (SocialNetworkException)
            {
                return false;
            }
        }

        /// <summary>
        /// First() throws InvalidOperationException when the permission has no Facebook string.
        /// Only SocialNetworkException is caught here, so that exception reaches the caller.
        /// </summary>
        public async Task<bool> HasPermission(SocialNetworkPermission permission)
        {
            try
            {
                return await
                    WrapException(() => _facebook.HasPermission(SocialToFacebookPermission(Enumerable.Repeat(permission, 1)).First()), "permissions", 2);
            }
            catch (SocialNetworkException e)
            {
                Log.Error("HasPermission call failed", e);
                return false;
            }
        }

        public Task<string> FetchDeferedDeepLinks()
        {
            // Allows only one attempt, so a lost connection surfaces as NoResponseException
            // without a retry.
            return WrapException(() => _facebook.FetchDeferredAppLinkData(), "apprequests", 1);
        }

        /// <summary>
        /// Makes the same request and returns the same result as AcquirePermission, but also
        /// streams PERMISSION_REQUEST_SHOW, then APPROVE or DECLINE depending on whether every
        /// permission was granted. A client failure is streamed as DECLINE before it is rethrown.
        /// The events list SocialNetworkPermission names, not Facebook strings.
        /// </summary>
        public async Task<bool> AquirePermission(string source, params SocialNetworkPermission[] requestedPermissions)
        {
            try
            {
                Log.Info("Aquiring permissions: " + string.Join(",", requestedPermissions));
                var requestedFbPermissions = SocialToFacebookPermission(requestedPermissions);
                return await
                    WrapException(async () =>
                        {
                            LogEvent(() => new FacebookInternalPermissionsFlowEvent("PERMISSION_REQUEST_SHOW", string.Join(",",requestedPermissions), source ?? "unknown", string.Empty));

                            HashSet<string> granted;
                            try
                            {
                                granted = await _facebook.RequestNewPermissions(requestedFbPermissions);
                                granted.IsSupersetOf(requestedFbPermissions);
                                if (granted.IsSupersetOf(requestedFbPermissions))
                                {
                                    LogEvent(() => new FacebookInternalPermissionsFlowEvent("PERMISSION_REQUEST_APPROVE", string.Join(",",requestedPermissions), source ?? "unknown", string.Empty));
                                }
                                else
                                {
                                    LogEvent(() => new FacebookInternalPermissionsFlowEvent("PERMISSION_REQUEST_DECLINE", string.Join(",", requestedPermissions), source ?? "unknown", string.Empty));
                                }

                            }
                            catch (Exception e)
                            {
                                Log.Error(LogCategory.Social, $"Unable to request new permissions {string.Join(",", requestedFbPermissions)}", e);
                                LogEvent(() => new FacebookInternalPermissionsFlowEvent("PERMISSION_REQUEST_DECLINE", string.Join(",", requestedPermissions), source ?? "unknown", string.Empty));
                                throw;
                            }
                            return granted.IsSupersetOf(requestedFbPermissions);
                        }, "permissions", 2);
            }
            catch (SocialNetworkException)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the same user object as CreateSocialUser, but reports errors under the source
        /// "user_info".
        /// </summary>
        public Task<SocialNetworkUserInfo> GetMe()
        {
            return WrapException<SocialNetworkUserInfo>(async () =>
            {
                var fbUser = await _facebook.GetMe();
                return new SocialNetworkUserInfo(GetUserAvatarUriDelegate)
                {
                    AccessToken = fbUser.AccessToken,
                    Id = fbUser.Id,
                    FirstName = fbUser.FirstName,
                    LastName = fbUser.LastName,
                    Country = fbUser.Country,
                    City = fbUser.City,
                    Email = fbUser.Email,
                    LikedPages = fbUser.LikedPages,
                    GameFriendsCount = fbUser.FriendsInAppCount,
                    Gender = ConvertGender(fbUser.Gender)
                };
            }, "user_info", 2);
        }

        /// <summary>
        /// Maps Facebook strings back to SocialNetworkPermission and skips any string without a
        /// case, such as public_profile.
        /// </summary>
        private static IEnumerable<SocialNetworkPermission> FacebookToSocialPermission(IEnumerable<string> permissions)
        {
            foreach (var p in permissions)
            {
                switch (p)
                {
                    case "user_friends":
                        yield return SocialNetworkPermission.Friends;
                        break;
                    case "email":
                        yield return SocialNetworkPermission.Email;
                        break;
                    case "publish_actions":
                        yield return SocialNetworkPermission.Sharing;
                        break;
                }
            }
        }

        /// <summary>
        /// This lazy iterator runs the switch again on each enumeration and skips values without a
        /// case, so its output can be shorter than its input.
        /// </summary>
        private static IEnumerable<string> SocialToFacebookPermission(IEnumerable<SocialNetworkPermission> permissions)
        {
            foreach (var p in permissions)
            {
                switch (p)
                {
                    case SocialNetworkPermission.Friends:
                        yield return "user_friends";
                        break;
                    case SocialNetworkPermission.Email:
                        yield return "email";
                        break;
                    case SocialNetworkPermission.Sharing:
                        yield return "publish_actions";
                        break;
                }
            }
        }

        /// <summary>
        /// Inserts the user id, width and height into the Graph picture query; the sizes are
        /// formatted as plain integers.
        /// </summary>
        private static string GetUserAvatarUri(string userSnId, int width, int height)
        {
            return
                string.Format("http://graph.facebook.com/{0}/picture?width={1}&height={2}", userSnId, width, height);
        }

        /// <summary>
        /// An unmapped Facebook gender throws NotSupportedException, and no caller here converts
        /// it.
        /// </summary>
        private static Gender ConvertGender(Facebook.Common.Model.Gender gender)
        {
            switch (gender)
            {
                case Facebook.Common.Model.Gender.Male:
                    return Gender.Male;
                case Facebook.Common.Model.Gender.Female:
                    return Gender.Female;
                case Facebook.Common.Model.Gender.Other:
                    return Gender.Other;
                default:
                    throw new NotSupportedException();
            }
        }

        private static Logger Log = LogManager.Default.GetLogger("FacebookSocialNetwork");

        /// <summary>
        /// maxNumOfRetries counts total attempts. With 2, a NoResponseException on the first
        /// attempt leads to one more call, and the exception is rethrown on the second. Only lost
        /// connections are retried; any other exception leaves on the first attempt. A value of 1
        /// skips the loop, and a value below 1 never equals trialNo, so lost connections would be
        /// retried without limit.
        /// </summary>
        private async Task<T> WrapException<T>(Func<Task<T>> taskFunc, string source, int maxNumOfRetries)
        {
            if (1 == maxNumOfRetries)
            {
                return await WrapExceptionInternal(taskFunc, source);
            }

            var trialNo = 0;
            while (true)
            {
                try
                {
                    trialNo ++;
                    return await WrapExceptionInternal(taskFunc, source);
                }
                catch (Core.NoResponseException)
                {
                    // WrapExceptionInternal has turned a lost connection into NoResponseException.
                    // On the last attempt the exception is rethrown to the caller.
                    if(trialNo == maxNumOfRetries)
                        throw;

                    // Each retry calls taskFunc again, so the whole client operation restarts from
                    // the beginning.
                    Log.Debug("Retrying Facebook call from source '{0}'", source);

                    //intentionally empty - retry ...
                }
            }
        }

        /// <summary>
        /// FacebookNoInternetException becomes NoResponseException so that WrapException can retry
        /// it. Any other FacebookException is logged, classified, streamed as an error event and
        /// rethrown as SocialNetworkException. Exceptions of other types pass through untouched.
        /// </summary>
        private async Task<T> WrapExceptionInternal<T>(Func<Task<T>> taskFunc, string source)
        {
            try
            {
                return await taskFunc();
            }
            catch (FacebookNoInternetException ex)
            {
                throw new Core.NoResponseException(ex.Message, ex);
            }
            catch (FacebookException ex)
            {
                Log.Error("Facebook call failed", ex);

                var errorType = GetErrorTypeFromException(ex);

                // Both missing authorization and a changed user trigger the login-required flow
                // and raise the matching ISocialNetwork event before the exception is rethrown.
                if (SocialErrorType.NoAuth == errorType)
                {
                    _unauthorizedHandler.UserUnauthorized();
                    UserUnauthorized?.Invoke();
                }
                else if(SocialErrorType.UserChanged == errorType)
                {
                    _unauthorizedHandler.UserUnauthorized();
                    UserChanged?.Invoke();
                }

                // Runs after the authorization callbacks. LogEvent swallows send failures, so the
                // SocialNetworkException below is still thrown.
                LogEvent(() => new FacebookInternalErrorEvent(errorType.ToString(), ex.ToString(), source, string.Empty));

                throw new SocialNetworkException("Social network call failed", ex, errorType);
            }
        }

        /// <summary>
        /// Tests the subclasses in a fixed order, returns the first match and falls back to
        /// Unknown.
        /// </summary>
        private static SocialErrorType GetErrorTypeFromException(FacebookException facebookException)
        {
            if (facebookException is FacebookNoPermissionException)
                return SocialErrorType.NoPermission;
            if (facebookException is FacebookUserChangedException)
                return SocialErrorType.UserChanged;
            if (facebookException is FacebookUnauthorizedCallException)
                return SocialErrorType.NoAuth;
            if (facebookException is FacebookUserCancelledException)
                return SocialErrorType.Cancelled;

            return SocialErrorType.Unknown;
        }

        /// <summary>
        /// Awaits the plain task and returns Unit.Nothing, so the generic retry loop also serves
        /// operations with no result.
        /// </summary>
        private Task WrapException(Func<Task> taskFunc, string source, int maxNumOfRetries)
        {
            return WrapException(async () => { await taskFunc(); return Unit.Nothing; }, source, maxNumOfRetries);
        }

        /// <summary>
        /// Only detaches the dialog handlers; the client itself is left as it is.
        /// </summary>
        public void Dispose()
        {
            _facebook.DialogOpened -= FacebookOnDialogOpened;
            _facebook.DialogClosed -= FacebookOnDialogClosed;
        }

        /// <summary>
        /// The factory runs inside the try, so a failure while building the event is logged as a
        /// warning just like a send failure and never reaches the caller.
        /// </summary>
        public void LogEvent(Func<ESEventBase> factory)
        {
            try
            {
                var esEvent = factory();
                _eventStreaming.SendEvent(esEvent);
            }
            catch (Exception e)
            {
                Log.Warn("Send ES event failed: {0} --> {1}", e.Message, e.StackTrace);
            }
        }
    }
}
