/*
 * Exercises the decorators that adapt platform services. The exit prompt is moved onto the game
 * thread, text calls run on a given TaskScheduler, and key-value storage is wrapped. The test also
 * does a JSON serializer round trip and checks the exit stub and the session-expired events. Three
 * private fakes record what reaches the wrapped interface. Prompt notes the calling thread and
 * returns an answer the test completes by hand. Communicator logs call names and the scheduler
 * that was current. MemoryStorage keeps values in a dictionary. The game-backed checks run inside
 * the using block; the remaining adapters need no game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Settings;
using Monosyne.Platform;
using SYDENOR.Common.Env;
using SYDENOR.Common.Settings;
using SYDENOR.Common.SocialNetwork;

namespace SYDENOR.Common.Tests
{
    public class PlatformAdaptersTests
    {
        /// <summary>
        /// PromptExit records the thread that called it and returns Answer's task, so the test
        /// decides when the prompt finishes and with what value.
        /// </summary>
        private class Prompt : IApplicationExit
        {
            public readonly TaskCompletionSource<bool> Answer = new TaskCompletionSource<bool>();
            public int? ThreadId;

            public Task<bool> PromptExit()
            {
                ThreadId = Environment.CurrentManagedThreadId;
                return Answer.Task;
            }
        }

        /// <summary>
        /// Only SendSms, SendEmail, SendWhatsApp and the CanSendSms getter go through Record; the
        /// other properties return constants and leave no trace.
        /// </summary>
        private class Communicator : ITextCommunicator
        {
            public readonly List<string> Calls = new List<string>();
            public TaskScheduler Scheduler;

            public void SendSms(string text) { Record("sms " + text); }
            public void SendEmail(string title, string body) { Record("email " + title); }
            public void SendWhatsApp(string message) { Record("whatsapp " + message); }
            public bool CanSendSms { get { Record("can sms"); return true; } }
            public bool CanSendEmail { get { return true; } }
            public bool IsWhatsAppSupported { get { return false; } }
            public bool CanSendWhatsApp { get { return false; } }

            private void Record(string call)
            {
                // The list and Scheduler are updated together under one lock, since calls may
                // arrive from scheduler threads.
                lock (Calls)
                {
                    Calls.Add(call);
                    // TaskScheduler.Current is the scheduler of the task running the call, so
                    // after the decorator's calls it should be the exclusive scheduler.
                    Scheduler = TaskScheduler.Current;
                }
            }
        }

        private class MemoryStorage : IKeyValueStorage
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            /// <summary>
            /// A missing key gives defaultValue; a stored value of another type makes the cast
            /// throw InvalidCastException.
            /// </summary>
            public T Get<T>(string key, T defaultValue) { object v; return _values.TryGetValue(key, out v) ? (T)v : defaultValue; }
            /// <summary>
            /// value is default(T) when the key is absent, and the return value says whether the
            /// key exists.
            /// </summary>
            public bool TryGet<T>(string key, out T value) { value = Get(key, default(T)); return _values.ContainsKey(key); }
            public void Put<T>(string key, T value) { _values[key] = value; }
            public void Clear() { _values.Clear(); }
            /// <summary>
            /// The type argument is ignored; only the key is checked.
            /// </summary>
            public bool IsSet<T>(string key) { return _values.ContainsKey(key); }
            public void Remove(string key) { _values.Remove(key); }
            public IList<string> GetAllKeys() { return _values.Keys.ToList(); }
        }

        [Fact]
        public async Task AdaptersRunOnTheirThreadsAndForwardEveryCall()
        {
            using (var assets = TestAssets.Default())
            using (var game = new TestGame(new StandInPlatform(960, 640, assets.Folder)))
            {
                game.Initialize();
                // The test expects this thread to serve as the game thread once Initialize has
                // run.
                var gameThread = Environment.CurrentManagedThreadId;
                var environment = game.Platform.GameThreadEnvironment;
                var prompt = new Prompt();
                var exit = new ApplicationExitDecorator(prompt, environment);

                Task<bool> first = null;
                // PromptExit is called from a worker thread, and the wrapped prompt is not reached
                // until the game ticks, so ThreadId is still null after Join.
                var worker = new Thread(() => first = exit.PromptExit());
                worker.Start();
                worker.Join();
                Assert.Null(prompt.ThreadId);
                game.Tick(16f);
                Assert.Equal(gameThread, prompt.ThreadId);
                // A second prompt while the first is still open returns false at once instead of
                // waiting for the answer.
                Assert.False(await exit.PromptExit());
                prompt.Answer.SetResult(true);
                game.Frames(2);
                // The first caller gets true from the answer set above, after the frames have run.
                Assert.True(await first);

                Assert.Equal(gameThread, new ThreadEnvironmentDecorator(environment).ManagedThreadId);
            }

            var scheduler = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            var communicator = new Communicator();
            // Both the void SendSms and the CanSendSms getter reach the communicator on the
            // exclusive scheduler, in the order they were made.
            var active = new ITextCommunicatorActiveObjectDecorator(communicator, scheduler);
            active.SendSms("hi");
            Assert.True(active.CanSendSms);
            Assert.Same(scheduler, communicator.Scheduler);
            Assert.Equal(new[] { "sms hi", "can sms" }, communicator.Calls);

            // The storage calls all pass through the decorator to MemoryStorage: put, typed read,
            // default for a missing key, key listing and removal.
            var storage = new SecuredStorageDecorator(new MemoryStorage());
            storage.Put("coins", 5);
            int coins;
            Assert.True(storage.TryGet("coins", out coins));
            Assert.Equal(5, coins);
            Assert.Equal(7, storage.Get("gems", 7));
            Assert.True(storage.IsSet<int>("coins"));
            Assert.Equal(new[] { "coins" }, storage.GetAllKeys());
            storage.Remove("coins");
            Assert.False(storage.IsSet<int>("coins"));

            var serializer = new JsonObjectSerializer();
            var buffer = new MemoryStream();
            serializer.Write(buffer, new Dictionary<string, int> { { "a", 1 } });
            // Reading from a new stream over the written bytes starts at position zero.
            Assert.Equal(1, serializer.Read<Dictionary<string, int>>(new MemoryStream(buffer.ToArray()))["a"]);

            Assert.False(await new ApplicationExitStub().PromptExit());

            var expired = 0;
            var session = new UnauthorizedSessionHandler();
            session.GameSessionExpired += () => expired++;
            // Only GameSessionExpired has a handler, so firing the social event leaves expired at
            // 1.
            session.FireGameSessionExpired();
            session.FireSocialSessionExpired();
            Assert.Equal(1, expired);
        }
    }
}
