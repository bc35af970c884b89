/*
 * Downloads images over HTTP through a CachingHandler and returns them as raw streams, decoded
 * images, sprite frame sheets or initialized sprite scene objects. Each entry point funnels into
 * LoadInternal, which makes at most two attempts with a one-second pause between them.
 * LoadInternal returns null on an empty URL, on cancellation, or when both attempts fail.
 * LoadInQueue, LoadAsImage and LoadAsSpriteFrameSheet run through one shared TaskQueuer built with
 * 3, while Load skips the queue. LoadAsSpriteSceneObject is queued only through its sprite sheet
 * step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Cache;
using Core.Http;
using Core.Utils;
using Monosyne;
using Monosyne.Content;
using Monosyne.Graphics;
using Monosyne.Images;
using Monosyne.Media;
using Monosyne.Renderers;
using Monosyne.Scene.V2;
using Monosyne.Src.Graphics;
using SYDENOR.Common.Logging;
using SYDENOR.Common.Resources.Cache;
using XLog;
using Logger = XLog.Logger;

namespace SYDENOR.Common.Network
{
    public class WebImageLoader
    {
        private readonly Game _game;
        private readonly CacheManager _cacheManager;
        private readonly HttpClientFactory _httpClientFactory;
        private readonly TaskQueuer _queuer;

        public WebImageLoader(Game game, CacheManager cacheManager, HttpClientFactory httpClientFactory)
        {
            _game = game;
            _cacheManager = cacheManager;
            _httpClientFactory = httpClientFactory;
            _queuer = new TaskQueuer(3);
        }

        public CacheManager Cache
        {
            get { return _cacheManager; }
        }

        /// <summary>
        /// This method uses TaskQueuer
        /// </summary>
        public Task<Stream> LoadInQueue(string url, CancellationToken cancellationToken = default(CancellationToken), bool forceReload = false)
        {
            // The same token goes both to the queue call and to the download itself.
            return _queuer.PerformInQueue(
                () => LoadInternal(url, cancellationToken, forceReload),
                cancellationToken);
        }

        public Task<Stream> Load(string url, CancellationToken cancellationToken = default(CancellationToken), bool forceReload = false)
        {
            return LoadInternal(url, cancellationToken, forceReload);
        }

        /// <summary>
        /// This method uses TaskQueuer and provide image
        /// </summary>
        public Task<Image> LoadAsImage(string url,
            ImageOption options = default(ImageOption),
            CancellationToken cancellationToken = default(CancellationToken),
            bool forceReload = false)
        {
            return _queuer.PerformInQueue(async () =>
            {
                // The stream is disposed when this block ends, after decoding. A failed download
                // and a cancellation both produce null, so callers cannot tell them apart.
                using (var stream = await LoadInternal(url, cancellationToken, forceReload).ConfigureAwait(false))
                {
                    if (stream == null || cancellationToken.IsCancellationRequested)
                        return null;

                    // The platform image provider is fetched on each call, and decoding runs
                    // inside the queued work rather than on the caller.
                    return (_game.Platform.GetMediaProvider(typeof (IImageProvider)) as IImageProvider).Decode(
                        stream, options);
                }
            }, cancellationToken);
        }

        public Task<SpriteFrameSheet> LoadAsSpriteFrameSheet(string url,
            CancellationToken cancellationToken = default(CancellationToken),
            bool forceReload = false)
        {
            return _queuer.PerformInQueue(async () =>
            {
                using (var stream = await LoadInternal(url, cancellationToken, forceReload).ConfigureAwait(false))
                {
                    if (stream == null || cancellationToken.IsCancellationRequested)
                        return null;

                    // The texture is read while the stream is still open. A null texture or a late
                    // cancellation yields null instead of a sheet.
                    var texture = TextureReader.ReadTexture(
                        stream,
                        _game.Platform.GetMediaProvider(typeof (IImageProvider)) as IImageProvider,
                        _game.Platform);

                    if (texture == null || cancellationToken.IsCancellationRequested)
                        return null;

                    return SpriteFrameSheet.Create(texture);
                }
            }, cancellationToken);
        }

        public async Task<SpriteRendererSceneObject> LoadAsSpriteSceneObject(string url, Monosyne.Size size,
            CancellationToken cancellationToken = default(CancellationToken),
            bool forceReload = false)
        {
            // Only the download and the texture read are queued. Because of ConfigureAwait(false),
            // building and initializing the scene object below runs on whatever thread resumes
            // this await.
            var spriteFrameSheet = await LoadAsSpriteFrameSheet(url, cancellationToken, forceReload).ConfigureAwait(false);

            if (spriteFrameSheet == null || cancellationToken.IsCancellationRequested)
                return null;

            // The sheet is shown stretched to the requested size, and the object is initialized
            // before it is returned.
            var sprite = new SpriteReferenceSceneObject(_game)
            {
                SpriteFrameSheetReference = spriteFrameSheet,
                NormalSpriteRenderer = {StretchMode = StretchMode.Stretch},
                Size = size
            };

            sprite.Initialize();
            return sprite;
        }

        private static readonly Logger Log = LogManager.Default.GetLogger("WebImage");

        private async Task<Stream> LoadInternal(string url,
            CancellationToken cancellationToken = default(CancellationToken),
            bool forceReload = false)
        {
            Log.Debug(LogCategory.Network, $"Start to download image by url \"{url}\"");

            if (string.IsNullOrEmpty(url))
            {
                Log.Warn(LogCategory.Network, "Failed loading web image by empty url");
                return null;
            }

            // timesToRepeat starts at 1 and drops by one on each failure, and the loop runs while
            // it is 0 or more. If the first attempt fails, the count becomes 0, the second attempt
            // starts after 1000 ms, and a second failure makes it -1 and ends the loop with a null
            // stream.
            int timesToRepeat = 1;
            bool isDownloadSuccessful = false;
            Stream stream;
            do
            {
                try
                {
                    // Only the retry waits. The delay observes the token, so cancelling during the
                    // wait throws and returns null through the cancel handler.
                    if (timesToRepeat == 0)
                        await Task.Delay(1000, cancellationToken);

                    // Each attempt creates a new client with a new CachingHandler, which receives
                    // forceReload.
                    var response = await _httpClientFactory.Create(new CachingHandler(_cacheManager, forceReload))
                        .GetAsync(url, cancellationToken).ConfigureAwait(false);
                    
                    Log.Debug(LogCategory.Network, $"Image \"{url}\" has been downloaded");
                    // Any response that reaches this point counts as a successful download and
                    // ends the loop.
                    stream = await response.Content.ReadAsStreamAsync();
                    isDownloadSuccessful = true;
                }
                catch (OperationCanceledException)
                {
                    // A cancellation from the request or from the delay ends loading at once, with
                    // no retry.
                    Log.Trace(LogCategory.Network, $"Loading web image by url \"{url}\" was cancelled");
                    return null;
                }
                catch (Exception ex)
                {
                    // Any other error clears the stream and uses up one attempt.
                    stream = null;
                    timesToRepeat--;
                    Log.Warn(LogCategory.Network, $"Failed loading web image by url \"{url}\"", ex);
                }
            } while (!isDownloadSuccessful && timesToRepeat >= 0);

            // A cancellation noticed after a successful download still returns null.
            if (cancellationToken.IsCancellationRequested)
                return null;

            return stream;
        }
    }
}
