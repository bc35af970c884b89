/*
 * Tests the web image loader and the web image scene object against a real loopback HttpListener
 * and a temporary cache folder. The game is ticked so that work marshalled to the game thread can
 * finish. The WebImages fixture counts requests per path so tests can tell cache hits from network
 * fetches. Its Gate holds /slow.png answers so that downloads stay in flight. The tests cover
 * caching, forced reloads, shared concurrent downloads, null results for empty, missing or
 * cancelled requests, and a stream overriding a running download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Cache;
using Core.Http;
using Monosyne;
using Monosyne.Platform;
using Monosyne.Renderers;
using Monosyne.Scene.V2;
using Monosyne.Src.Utils;
using SYDENOR.Common.Network;
using SYDENOR.Common.UI.Controls;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.Tests
{
    /// <summary>
    /// A game with a WebImageLoader over a temporary cache folder, and a loopback server: *.png answers a 3x2 PNG
    /// (/slow.png only once Gate is set), /text answers bytes that are no image, anything else 404.
    /// </summary>
    public sealed class WebImages : IDisposable
    {
        /// <summary>
        /// Built once per fixture; tests compare downloaded bytes against this exact array.
        /// </summary>
        public readonly byte[] Png = MakePng(3, 2);
        /// <summary>
        /// Starts set, so /slow.png answers at once until a test resets the gate.
        /// </summary>
        public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
        public readonly string Url;
        public readonly TestGame Game;
        public readonly WebImageLoader Loader;
        /// <summary>
        /// Written from concurrent Answer tasks. Keys are AbsolutePath, so query strings are
        /// dropped and "a.png?avatar=3" counts under "/a.png".
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> _requests =
            new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly TestAssets _assets = TestAssets.Default();
        /// <summary>
        /// A unique folder per fixture, so no test sees another test's cached files; it is deleted
        /// on Dispose.
        /// </summary>
        private readonly string _cache = Path.Combine(Path.GetTempPath(), "sydenor-cache-" + Guid.NewGuid().ToString("N"));

        public WebImages()
        {
            // Port 0 makes the OS pick a free port; the probe is stopped so the HttpListener can
            // bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The serve loop runs in the background for the fixture's lifetime and ends when the
            // listener is closed.
            Task.Run(Serve);
            Game = new TestGame(new StandInPlatform(1280, 720, _assets.Folder));
            Game.Initialize();
            Loader = new WebImageLoader(Game, new CacheManager(_cache), new HttpClientFactory());
        }

        public int Requests(string path)
        {
            return _requests.TryGetValue(path, out var count) ? count : 0;
        }

        /// <summary>Ticks the game until the task completes (at most about 5 s) and returns its result.</summary>
        public T Run<T>(Task<T> task)
        {
            // Each pass ticks the game, which runs game-thread work, then sleeps; 300 passes of at
            // least 15 ms give roughly 5 s. A faulted task makes Result throw.
            for (var i = 0; i < 300 && !task.IsCompleted; i++)
            {
                Game.Tick(16f);
                Thread.Sleep(15);
            }
            Assert.True(task.IsCompleted, "timed out");
            return task.Result;
        }

        public static byte[] Bytes(Stream stream)
        {
            Assert.NotNull(stream);
            var copy = new MemoryStream();
            // Copies from the stream's current position to its end.
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        public void Dispose()
        {
            // Releases any Answer blocked on /slow.png before the listener closes, so no request
            // waits out its 5 s limit.
            Gate.Set();
            _listener.Close();
            Game.Dispose();
            _assets.Dispose();
            Directory.Delete(_cache, true);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this await throw, which is the loop's only exit.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Each request is answered on its own task, so a held /slow.png does not stall
                // other requests.
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            // The request is counted before the gate wait, so a test can see that a held request
            // has arrived.
            _requests.AddOrUpdate(path, 1, (_, n) => n + 1);
            if (path == "/slow.png")
                Gate.Wait(5000);
            // Paths ending in .png get the PNG and /text gets ASCII bytes that are not an image;
            // anything else gets null and so a 404 with an empty body.
            var body = path.EndsWith(".png") ? Png : path == "/text" ? Encoding.ASCII.GetBytes("no image") : null;
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        /// <summary>An RGBA PNG of that size: signature, IHDR, one zlib IDAT of zero-filtered rows, IEND.</summary>
        private static byte[] MakePng(int width, int height)
        {
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                zlib.Write(new byte[height * (1 + width * 4)]);
            var header = new List<byte>(BigEndian(width));
            header.AddRange(BigEndian(height));
            // Bit depth 8, colour type 6 (RGBA), then compression, filter and interlace all 0.
            header.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            // The fixed eight-byte PNG signature.
            var png = new List<byte> { 137, 80, 78, 71, 13, 10, 26, 10 };
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(List<byte> png, string type, byte[] data)
        {
            // The CRC covers the type and data but not the length field.
            var typed = new List<byte>(Encoding.ASCII.GetBytes(type));
            typed.AddRange(data);
            // Bitwise CRC-32 over the reflected polynomial 0xEDB88320, starting from all ones and
            // inverted when written.
            var crc = ~0u;
            foreach (var b in typed)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.AddRange(BigEndian(data.Length));
            png.AddRange(typed);
            png.AddRange(BigEndian((int)~crc));
        }

        private static byte[] BigEndian(int value)
        {
            // Most significant byte first, e.g. 3 becomes 00 00 00 03.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }

    public class WebImagesTests
    {
        [Fact]
        public void WebImageSceneObjectShowsTheDownloadedImageOnTheGameThread()
        {
            using (var web = new WebImages())
            {
                var image = new WebImageSceneObject(web.Game, web.Loader);
                var onGameThread = false;
                // The handler records whether the Loaded report arrived on the game thread.
                image.Loaded += ok => onGameThread = Guard.GetThreadType() == Guard.ThreadType.Game;

                Assert.True(web.Run(image.LoadImageAsync(web.Url + "a.png")));
                Assert.True(onGameThread);
                Assert.Equal(3, image.SpriteFrameSheetReference.Texture.Width);
                Assert.Equal(2, image.SpriteFrameSheetReference.Texture.Height);
            }
        }

        [Fact]
        public void LoaderServesRepeatsFromTheCacheAndForceReloadFromTheNetwork()
        {
            using (var web = new WebImages())
            {
                var url = web.Url + "a.png";
                // The same URL goes through five loader entry points; the single request counted
                // afterwards shows that each repeat came from the cache.
                Assert.Equal(web.Png, WebImages.Bytes(web.Run(web.Loader.Load(url))));
                Assert.Equal(web.Png, WebImages.Bytes(web.Run(web.Loader.LoadInQueue(url))));
                var decoded = web.Run(web.Loader.LoadAsImage(url));
                Assert.Equal(new[] { 3, 2 }, new[] { decoded.Width, decoded.Height });
                var sheet = web.Run(web.Loader.LoadAsSpriteFrameSheet(url));
                Assert.Equal(new[] { 3, 2 }, new[] { sheet.Texture.Width, sheet.Texture.Height });
                var sprite = Assert.IsType<SpriteReferenceSceneObject>(web.Run(web.Loader.LoadAsSpriteSceneObject(url, new Size(30, 20))));
                // The sprite takes the requested 30x20 size and stretches the 3x2 image to fill
                // it.
                Assert.Equal(new Size(30, 20), sprite.Size);
                Assert.Equal(StretchMode.Stretch, sprite.NormalSpriteRenderer.StretchMode);
                Assert.Equal(1, web.Requests("/a.png"));

                // forceReload skips the cache, so the server count rises to 2.
                Assert.Equal(web.Png, WebImages.Bytes(web.Run(web.Loader.Load(url, forceReload: true))));
                Assert.Equal(2, web.Requests("/a.png"));
            }
        }

        [Fact]
        public void ManySpriteLoadsAtOnceAllCompleteAndLeaveTheLoaderFree()
        {
            using (var web = new WebImages())
            {
                var loads = new Task<SpriteRendererSceneObject>[10];
                // The loads are started on the game thread; the following Tick runs the marshalled
                // action, which fills the array before any element is awaited.
                web.Game.Platform.GameThreadEnvironment.MarshalAsync(() =>
                {
                    for (var k = 0; k < loads.Length; k++)
                        loads[k] = web.Loader.LoadAsSpriteSceneObject(web.Url + "a.png?avatar=" + k, new Size(20, 15));
                });
                web.Game.Tick(16f);
                foreach (var load in loads)
                {
                    var sprite = Assert.IsType<SpriteReferenceSceneObject>(web.Run(load));
                    Assert.Equal(new Size(20, 15), sprite.Size);
                    Assert.Equal(3, sprite.SpriteFrameSheetReference.Texture.Width);
                }
                // After ten simultaneous loads, a queued load of an already-fetched URL still
                // completes, so the queue is not left blocked.
                Assert.NotNull(web.Run(web.Loader.LoadInQueue(web.Url + "a.png?avatar=0")));
            }
        }

        [Fact]
        public void ConcurrentLoadsOfOneUrlShareOneDownload()
        {
            using (var web = new WebImages())
            {
                var url = web.Url + "slow.png";
                web.Gate.Reset();
                var loads = new[]
                {
                    web.Loader.Load(url), web.Loader.LoadInQueue(url), web.Loader.Load(url, forceReload: true)
                };
                // Polls for up to about 2 s until the held request arrives, then waits 200 ms more
                // so that any second request could show up before the gate opens.
                for (var i = 0; i < 100 && web.Requests("/slow.png") == 0; i++)
                    Thread.Sleep(20);
                Thread.Sleep(200);
                web.Gate.Set();

                foreach (var load in loads)
                    Assert.Equal(web.Png, WebImages.Bytes(web.Run(load)));
                // All three calls, including the forced reload, share one download.
                Assert.Equal(1, web.Requests("/slow.png"));
            }
        }

        [Fact]
        public void EmptyUrlNotFoundAndCancellationGiveNull()
        {
            using (var web = new WebImages())
            {
                var url = web.Url + "a.png";
                var cancelled = new CancellationToken(true);
                Assert.Null(web.Run(web.Loader.Load("")));
                Assert.Null(web.Run(web.Loader.LoadAsSpriteSceneObject(null, new Size(30, 20))));
                // With an already-cancelled token the call gives null, and no request reaches the
                // server.
                Assert.Null(web.Run(web.Loader.Load(url, cancelled)));
                Assert.Null(web.Run(web.Loader.LoadInQueue(url, cancelled)));
                Assert.Equal(0, web.Requests("/a.png"));

                var watch = Stopwatch.StartNew();
                Assert.Null(web.Run(web.Loader.LoadAsSpriteFrameSheet(web.Url + "missing")));
                // The 404 is fetched twice, and the 1 to 4 s elapsed range shows a delay of at
                // least a second before the second attempt.
                Assert.Equal(2, web.Requests("/missing"));
                Assert.InRange(watch.ElapsedMilliseconds, 1000, 4000);
            }
        }

        [Fact]
        public void WebImageSceneObjectReportsNoImageAndTakesStreamsWithoutTheNetwork()
        {
            using (var web = new WebImages())
            {
                var image = new WebImageSceneObject(web.Game, web.Loader);
                Assert.False(web.Run(image.LoadImageAsync(web.Url + "text")));
                // Bytes that are not an image make the load report false and leave no sprite
                // sheet.
                Assert.Null(image.SpriteFrameSheetReference);

                var url = web.Url + "b.png";
                Assert.True(web.Run(image.LoadImageAsync(url)));
                // Loading the same URL again succeeds without a second request to /b.png.
                Assert.True(web.Run(image.LoadImageAsync(url)));
                Assert.Equal(1, web.Requests("/b.png"));

                // A stream set while a download runs wins: the cancelled download must not report or clear anything.
                var results = new List<bool>();
                image.Loaded += results.Add;
                web.Gate.Reset();
                // Setting Url starts a download that the reset gate holds; setting Stream right
                // after it supersedes that download.
                image.Url = web.Url + "slow.png";
                image.Stream = new MemoryStream(web.Png);
                // The gate stays reset here, so the slow download is still held while the stream
                // load finishes; Dispose releases it later.
                for (var i = 0; i < 30; i++)
                {
                    web.Game.Tick(16f);
                    Thread.Sleep(15);
                }
                Assert.Equal(new[] { true }, results);
                Assert.Equal(3, image.SpriteFrameSheetReference.Texture.Width);
            }
        }
    }
}
