/*
 * Checks small runtime helpers, some driven by a TestGame frame pulse and some on their own.
 * Animator and ProgressAnimator advance on FramePulse ticks, and AppEventAggregatorFactory
 * publishes a shared aggregator whose ShowingPopups stream merges four popup subjects.
 * ToggleAction with ToggleChain, the case-insensitive ConcurrentDictionary and ObjectPool are each
 * driven through a call sequence.
 */
using System;
using System.Collections.Generic;
using Monosyne.Platform;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.Tests
{
    public class RuntimeHelpersTests
    {
        /// <summary>
        /// Records Dispose so the pool test can tell which instances the pool disposed.
        /// </summary>
        private sealed class Pooled : IDisposable
        {
            public bool Disposed;

            public void Dispose()
            {
                Disposed = true;
            }
        }

        [Fact]
        public void AnimatesOnTheFramePulseAndSharesOneAggregator()
        {
            using (var assets = TestAssets.Default())
            using (var game = new TestGame(new StandInPlatform(960, 640, assets.Folder)))
            {
                game.Initialize();
                var values = new List<float>();
                var done = false;
                var animator = new Animator(game.FramePulse);
                // Interpolates from 0 to 10 over 100 ms, pushing each value into values and
                // calling the last callback when it ends.
                animator.LinearInterpolationWithDone(100f, 0f, 10f, values.Add, null, () => done = true);
                // Half the duration has passed: 50 / 100 × 10 = 5.
                game.Tick(50f);
                Assert.Equal(5f, values[values.Count - 1], 3);
                // Four more frames run past the end, so the last value is exactly 10 and done has
                // fired.
                game.Frames(4);
                Assert.Equal(10f, values[values.Count - 1]);
                Assert.True(done);

                var shown = new List<double>();
                var ends = 0;
                var progress = new ProgressAnimator(game.FramePulse, 40, shown.Add, null, () => ends++);
                // LastValue is the target at once, while the shown values catch up over the
                // following frames.
                progress.Animate(100, 100f);
                Assert.Equal(100, progress.LastValue);
                game.Frames(10);
                Assert.Equal(100, shown[shown.Count - 1], 5);
                Assert.Equal(1, ends);
                // A lower target is shown at once and ends the animation again without waiting for
                // a frame.
                progress.Animate(30, 100f);
                Assert.Equal(30, shown[shown.Count - 1]);
                Assert.Equal(2, ends);
            }

            var aggregator = new AppEventAggregator();
            // The constructor is called only to set the static Instance.
            new AppEventAggregatorFactory(aggregator);
            Assert.Same(aggregator, AppEventAggregatorFactory.Instance);
            var popups = new List<bool>();
            // Disposing the subscription at the end of the block stops later popup values reaching
            // popups.
            using (AppEventAggregatorFactory.Instance.ShowingPopups.Subscribe(popups.Add))
            {
                aggregator.ShowingPP.OnNext(true);
                aggregator.ShowingPO.OnNext(false);
                aggregator.ShowingTRS.OnNext(true);
                aggregator.ShowingPB.OnNext(false);
            }
            // Each subject's value arrives once, in the order it was pushed.
            Assert.Equal(new[] { true, false, true, false }, popups);
        }

        [Fact]
        public void TogglesCollectionsAndPoolsKeepTheirRules()
        {
            var log = new List<string>();
            var sound = new ToggleAction(() => log.Add("sound on"), () => log.Add("sound off"));
            var music = new ToggleAction(() => log.Add("music on"), () => log.Add("music off"));
            var chain = new ToggleChain(sound, music);
            sound.Toggle();
            music.Toggle();
            Assert.False(sound.IsOn);
            Assert.True(music.IsOn);
            // The first ToggleOff turns both actions off in chain order; the second finds nothing
            // to turn off and returns false.
            Assert.True(chain.ToggleOff());
            Assert.False(chain.ToggleOff());
            Assert.Equal(new[] { "sound on", "music on", "sound off", "music off" }, log);

            var dictionary = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Assert.True(dictionary.TryAdd("a", 1));
            // The comparer is OrdinalIgnoreCase, so "A" collides with "a".
            Assert.False(dictionary.TryAdd("A", 2));
            int removed;
            Assert.True(dictionary.TryRemove("a", out removed));
            Assert.Equal(1, removed);
            Assert.False(dictionary.TryRemove("a", out removed));
            // Keys and Values are copies, so changing the dictionary while walking them is safe.
            dictionary.TryAdd("b", 2);
            foreach (var key in dictionary.Keys)
                dictionary.TryAdd(key + "2", 3);
            // Values is a copy taken after b2 was added, so it has two entries: the first pass
            // removes b and the second finds it already gone.
            foreach (var value in dictionary.Values)
                dictionary.TryRemove("b", out removed);
            // Only b2 remains, because walking Keys added it and walking Values removed b.
            Assert.Equal(new[] { "b2" }, dictionary.Keys);

            var created = 0;
            var pool = new ObjectPool<Pooled>(() => { created++; return new Pooled(); }, 1);
            // Two takes in a row run the factory twice, as created confirms.
            var first = pool.TakeOne();
            var second = pool.TakeOne();
            pool.Return(first);
            // A returned object is handed out again instead of running the factory.
            Assert.Same(first, pool.TakeOne());
            Assert.Equal(2, created);
            pool.Return(second);
            // Dispose disposes what the pool holds (second) but not first, which the caller still
            // has.
            pool.Dispose();
            Assert.True(second.Disposed);
            Assert.False(first.Disposed);
        }
    }
}
