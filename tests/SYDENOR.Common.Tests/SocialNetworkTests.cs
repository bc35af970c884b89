/*
 * Runs FacebookSocialNetwork against InMemoryFacebook, with the user, friends, grantable
 * permissions and deferred deep link that NewFacebook sets up. The first test drives a full
 * session, including a login dialog that pauses the game and disables touch until it is answered.
 * The other two wrap the in-memory Facebook in FlakyFacebook to inject failures and count calls.
 * They check how each failure is classified, whether the login flow and user events are raised,
 * whether the call is retried, and what RecordingStreaming captures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Facebook.Common;
using Facebook.Common.Exceptions;
using Facebook.Common.Model;
using Monosyne.Platform;
using SYDENOR.Common.EventStreaming;
using SYDENOR.Common.SocialNetwork;

namespace SYDENOR.Common.Tests
{
    public class SocialNetworkTests
    {
        [Fact]
        public async Task SocialNetworkRunsOverTheSignInStandIn()
        {
            using (var assets = TestAssets.Default())
            {
                var platform = new StandInPlatform(1280, 720, assets.Folder);
                using (var game = new TestGame(platform))
                {
                    game.Initialize();
                    var fb = NewFacebook("user_friends", "email");
                    var events = new RecordingStreaming();
                    var network = new FacebookSocialNetwork(fb, game, new SocialNetworkUnauthorizedHandler(), events);

                    // A forced login re-asks only what was granted: nothing yet.
                    Assert.Equal("u1", (await network.AuthenticateAsync(true)).Id);
                    Assert.Empty(network.GrantedPermissions);

                    // The login dialog stays open until the user answers: paused game, touch off.
                    var answer = new TaskCompletionSource<bool>();
                    // Each dialog now waits on answer's task, so the login below stays pending
                    // until SetResult.
                    fb.DialogOpened += () => answer.Task;
                    var pulses = 0;
                    game.FramePulse.FramePulsate += ms => pulses++;
                    var login = network.AuthenticateAsync();
                    // While the dialog is open, two frames pass with no pulse and with touch
                    // disabled.
                    game.Frames(2);
                    Assert.False(login.IsCompleted);
                    Assert.False(platform.TouchPanel.IsEnabled);
                    Assert.Equal(0, pulses);
                    answer.SetResult(true);
                    // WaitAsync bounds the wait, so a login that never completes fails the test
                    // instead of hanging it.
                    await login.WaitAsync(TimeSpan.FromSeconds(2));
                    Assert.True(platform.TouchPanel.IsEnabled);
                    game.Frames(1);
                    // Touch is back, and the next frame pulses again.
                    Assert.Equal(1, pulses);

                    var me = await network.GetMe();
                    // After the dialog login both grantable permissions are granted.
                    Assert.Equal(new[] { "email", "user_friends" }, network.GrantedPermissions.OrderBy(p => p));
                    // Friend a is the only app user, hence a count of 1.
                    Assert.Equal(1, (await login).GameFriendsCount);
                    Assert.Equal(1, me.GameFriendsCount);
                    Assert.Equal(SocialNetwork.Gender.Female, me.Gender);

                    // With a the only app user, InGame returns a and All returns b and c.
                    // Excluding b leaves c invitable, and inviting b and c reports 2.
                    Assert.Equal(new[] { "a" }, (await network.GetFriends(SocialNetworkFriend.Kind.InGame)).Select(f => f.Id));
                    Assert.Equal(new[] { "b", "c" }, (await network.GetFriends(SocialNetworkFriend.Kind.All)).Select(f => f.Id));
                    Assert.Equal(new[] { "c" }, (await network.GetInvitableFriends(new[] { "b" })).Select(f => f.Id));
                    Assert.Equal(2, await network.InviteFriendsAsync(new SocialMessage("Join", "Spin with me"), new[] { "b", "c" }));

                    var post = new PostToWallMessage { UserId = "u1", Title = "Big win" };
                    // As the assertion below shows, the false call records an empty user id, while
                    // the true call and the dialog record u1.
                    await network.PostToWall(post, false);
                    await network.PostToWall(post, true);
                    Assert.True(await network.PostToWallViaDialog(post));
                    Assert.True(await network.PostOg("win", new Dictionary<string, string> { { "coins", "500" } }, "preview", false));
                    // Wall posts are shown by their userId and OG posts by their coins property.
                    Assert.Equal(new[] { "wall:", "wall:u1", "wall:u1", "og:500" },
                        fb.Posts.Select(p => p["kind"] + ":" + (p["kind"] == "og" ? p["coins"] : p["userId"])));

                    // Email and Friends are both grantable, so the request succeeds; Sharing is
                    // not, so the next request returns false.
                    Assert.True(await network.AcquirePermission("shop", SocialNetworkPermission.Email, SocialNetworkPermission.Friends));
                    Assert.False(await network.AquirePermission("shop", SocialNetworkPermission.Sharing));
                    Assert.True(await network.HasPermission(SocialNetworkPermission.Friends));
                    Assert.False(await network.HasPermission(SocialNetworkPermission.Sharing));
                    // Only two flow events are recorded, a show and a decline, each tagged with
                    // the source shop.
                    Assert.Equal(new[] { "PERMISSION_REQUEST_SHOW:shop", "PERMISSION_REQUEST_DECLINE:shop" },
                        events.Events.Cast<FacebookInternalPermissionsFlowEvent>().Select(e => e.action + ":" + e.source));

                    Assert.Equal("app://bonus", await network.FetchDeferedDeepLinks());
                    await network.LogoutAsync();
                    Assert.False(fb.IsLoggedIn);
                    network.Dispose();
                }
            }
        }

        [Fact]
        public async Task FailuresAreClassifiedRaiseTheLoginFlowAndAreLogged()
        {
            var fb = NewFacebook("email");
            var flaky = FlakyFacebook.Wrap(fb);
            var events = new RecordingStreaming();
            var handler = new SocialNetworkUnauthorizedHandler();
            // No dialog opens on these paths, so no game is needed.
            var network = new FacebookSocialNetwork((IFacebook)flaky, null, handler, events);
            int loginRequired = 0, unauthorized = 0, changed = 0;
            handler.LoginRequire += () => loginRequired++;
            network.UserUnauthorized += () => unauthorized++;
            network.UserChanged += () => changed++;

            // Logged out: NoAuth, tried once, login flow raised, FACEBOOK_ERROR sent.
            Assert.Equal(SocialErrorType.NoAuth, ErrorOf(network.GetFriends(SocialNetworkFriend.Kind.InGame)));
            Assert.Equal(1, flaky.Calls);
            // The tuple counts login flows raised, UserUnauthorized and UserChanged.
            Assert.Equal((1, 1, 0), (loginRequired, unauthorized, changed));
            var error = Assert.IsType<FacebookInternalErrorEvent>(Assert.Single(events.Events));
            Assert.Equal(("FACEBOOK_ERROR", "NoAuth", "friends"), (error.event_type, error.error_code, error.source));

            // Permission calls answer false on a classified failure.
            Assert.False(await network.HasPermission(SocialNetworkPermission.Email));
            Assert.False(await network.AcquirePermission("shop", SocialNetworkPermission.Email));
            // Both permission calls hit NoAuth again, and each raised the login flow, taking it
            // from 1 to 3.
            Assert.Equal(3, loginRequired);

            var failures = new (Exception, SocialErrorType)[]
            {
                (new FacebookUserChangedException("other user"), SocialErrorType.UserChanged),
                (new FacebookNoPermissionException("denied"), SocialErrorType.NoPermission),
                (new FacebookUserCancelledException("closed"), SocialErrorType.Cancelled),
                (new FacebookException("odd"), SocialErrorType.Unknown)
            };
            // Each failure is queued, so the next Task-returning call throws it before reaching
            // the in-memory Facebook.
            foreach (var (exception, type) in failures)
            {
                flaky.Failures.Enqueue(exception);
                // Resetting Calls shows that each classified failure is tried once, with no retry.
                flaky.Calls = 0;
                Assert.Equal(type, ErrorOf(network.GetMe()));
                Assert.Equal(1, flaky.Calls);
            }
            // Across the four failures the login flow was raised once more, UserUnauthorized twice
            // more and UserChanged once.
            Assert.Equal((4, 3, 1), (loginRequired, unauthorized, changed));
            // Skip(3) passes over the error events of the three NoAuth calls above.
            Assert.Equal(new[] { "UserChanged", "NoPermission", "Cancelled", "Unknown" },
                events.Events.OfType<FacebookInternalErrorEvent>().Skip(3).Select(e => e.error_code));

            // A failing event stream does not replace the classified failure.
            events.Broken = true;
            // The queue is empty, so GetMe reaches the logged-out Facebook and still fails as
            // NoAuth with the event stream throwing.
            Assert.Equal(SocialErrorType.NoAuth, ErrorOf(network.GetMe()));
        }

        [Fact]
        public async Task ALostConnectionIsRetriedOnceThenSurfacesAsNoResponse()
        {
            var fb = NewFacebook("email");
            // A session is already open; no dialog opens on these paths, so no game is needed.
            await fb.Authenticate(new[] { "email" }, false);
            var flaky = FlakyFacebook.Wrap(fb);
            var events = new RecordingStreaming();
            var handler = new SocialNetworkUnauthorizedHandler();
            var loginRequired = 0;
            handler.LoginRequire += () => loginRequired++;
            var network = new FacebookSocialNetwork((IFacebook)flaky, null, handler, events);
            // Offline is set after wrapping, so calls through flaky reach an offline Facebook.
            fb.Offline = true;

            // GetMe is tried, retried once and then fails as NoResponseException, which makes two
            // calls.
            await Assert.ThrowsAsync<Core.NoResponseException>(() => network.GetMe());
            Assert.Equal(2, flaky.Calls);
            // Deep links get a single attempt.
            await Assert.ThrowsAsync<Core.NoResponseException>(() => network.FetchDeferedDeepLinks());
            // Only one more call is made, so Calls goes from 2 to 3.
            Assert.Equal(3, flaky.Calls);
            // Lost connections send no error event and do not raise the login flow.
            Assert.Empty(events.Events);
            Assert.Equal(0, loginRequired);

            // One lost connection, then the retry answers.
            fb.Offline = false;
            flaky.Calls = 0;
            // The queued failure hits the first call, and the retry reaches the Facebook that is
            // now online.
            flaky.Failures.Enqueue(new FacebookNoInternetException("blip"));
            Assert.Equal("a", Assert.Single(await network.GetFriends(SocialNetworkFriend.Kind.InGame)).Id);
            Assert.Equal(2, flaky.Calls);
        }

        private static SocialErrorType ErrorOf(Task task)
        {
            // IsFaulted is checked without awaiting, so the call must fail before it returns to
            // the test; Task.Exception wraps the failure in an AggregateException, hence
            // InnerException.
            Assert.True(task.IsFaulted);
            return Assert.IsType<SocialNetworkException>(task.Exception.InnerException).ErrorType;
        }

        private static InMemoryFacebook NewFacebook(params string[] grantable)
        {
            // u1 is the signed-in user, and friend a is the only app user, which the
            // GameFriendsCount and friend-kind assertions rely on.
            var user = new FacebookUser { Id = "u1", FirstName = "Ann", Gender = Facebook.Common.Model.Gender.Female };
            var friends = new[]
            {
                new FacebookFriend { Id = "a", IsAppUser = true },
                new FacebookFriend { Id = "b" },
                new FacebookFriend { Id = "c" }
            };
            // grantable lists the permissions a login may grant, and the last argument is the
            // deferred deep link that FetchDeferedDeepLinks returns.
            return new InMemoryFacebook(user, friends, grantable, "app://bonus");
        }

        /// <summary>Forwards to the stand-in, counting calls and throwing the queued failures first.</summary>
        public class FlakyFacebook : DispatchProxy
        {
            public readonly Queue<Exception> Failures = new Queue<Exception>();
            public int Calls;
            private IFacebook _target;

            public static FlakyFacebook Wrap(IFacebook target)
            {
                // Create builds a runtime subclass of FlakyFacebook that implements IFacebook; the
                // cast goes through object because Create's declared return type is IFacebook.
                var proxy = (FlakyFacebook)(object)Create<IFacebook, FlakyFacebook>();
                proxy._target = target;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Only Task-returning members are counted and can fail; every other member passes
                // straight through.
                if (typeof(Task).IsAssignableFrom(method.ReturnType))
                {
                    Calls++;
                    // A queued failure is thrown synchronously from the call rather than as a
                    // faulted task, and each queued failure is used once.
                    if (Failures.Count > 0)
                        throw Failures.Dequeue();
                }
                return method.Invoke(_target, args);
            }
        }

        /// <summary>
        /// Keeps every sent event in order; with Broken set, SendEvent throws instead, so a test
        /// can check that a failing stream does not replace the reported error.
        /// </summary>
        private sealed class RecordingStreaming : IEventStreaming
        {
            public readonly List<ESEventBase> Events = new List<ESEventBase>();
            public bool Broken;

            public long Seed { get; set; }
            public TimeSpan DispatchPeriod { get; set; }
            public int DispatchSize { get; set; }
            public EventConfig Config => null;

            public void SendEvent(ESEventBase e)
            {
                if (Broken)
                    throw new InvalidOperationException("stream down");
                Events.Add(e);
            }

            public void SetEventSender(IEventSender eventSender) { }
            public void Configure(EventConfig conf) { }
            public void SetVariable(string key, string value) { }
            public void SetVariable(string key, Func<string> valueGetter) { }
            public void Dispose() { }
        }
    }
}
