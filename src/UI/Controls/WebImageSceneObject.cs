/*
 * Shows an image downloaded by WebImageLoader from Url, or read from an assigned Stream, by
 * decoding it into a sprite frame sheet and applying the result on the game thread. A static
 * semaphore lets at most two loads across all instances decode and wait to be applied at the same
 * time. Each new Url or Stream cancels the previous load so that its result is discarded. The
 * accepted stream is kept so the frame can be rebuilt when the graphics device becomes ready
 * again, and it is disposed on deinitialization.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Monosyne;
using Monosyne.Content;
using Monosyne.Ext;
using Monosyne.Graphics;
using Monosyne.Images;
using Monosyne.Media;
using Monosyne.Renderers;
using Monosyne.Scene.V2;
using Monosyne.Src.Utils;
using SYDENOR.Common.Network;

namespace SYDENOR.Common.UI.Controls {
	public class WebImageSceneObject: SpriteReferenceSceneObject {
		private static readonly Nito.AsyncEx.AsyncSemaphore Semaphore = new Nito.AsyncEx.AsyncSemaphore(2);

		private readonly Game _game;
		private readonly WebImageLoader _webImageLoader;
		private readonly bool _loadInQueue;

		private CancellationTokenSource _cancellationTokenSource;
		private string _url;
		private Stream _stream;
		/// <summary>
		/// When true, changing Url keeps the current image shown until the new one arrives, instead
		/// of clearing it first.
		/// </summary>
		public bool SuppressEarlyClean = false;

		public WebImageSceneObject(Game game, WebImageLoader webImageLoader, bool loadInQueue = true)
			: base(game) {
			_game = game;
			_webImageLoader = webImageLoader;
			_loadInQueue = loadInQueue;
			BlendState = game.RenderSupport.BlendStatesManager.AlphaBlend;
		}

		private void OnGraphicsDeviceReady() {
			if (_stream != null) {
				SpriteFrameSheetReference = CreateFrame(_stream);
			}
		}

		public string Url {
			get {
				return _url;
			}
			set {
				// A new URL, or any URL while no frame is loaded, cancels the current load, and a
				// non-null URL starts a download. Otherwise Loaded(true) is raised on the game
				// thread without reloading.
				if(_url != value || SpriteFrameSheetReference == null) {
					if(!SuppressEarlyClean) {
						SpriteFrameSheetReference = null;
					}
					_url = value;
					CancelCurrentDownload();
					if(_url != null) {
						StartDownload();
					}
				} else {
					Game.Platform.GameThreadEnvironment.MarshalAsync(() => Loaded(true));
				}
			}
		}

		private void CancelCurrentDownload() {
			if(_cancellationTokenSource != null) {
				_cancellationTokenSource.Cancel();
			}
		}

		private async void StartDownload() {
			var cancellation = _cancellationTokenSource = new CancellationTokenSource();
			var task = _loadInQueue
				? _webImageLoader.LoadInQueue(Url, cancellation.Token)
				: _webImageLoader.Load(Url, cancellation.Token);
			// ConfigureAwait(false) lets the continuation resume on any thread, so the thread type
			// is checked before loading from the result.
			var stream = await task.ConfigureAwait(false);
			if (Guard.GetThreadType() == Guard.ThreadType.UI) {
				LoadFromStream(stream, cancellation);
			} else {
				TaskUtils.Run(() => LoadFromStream(stream, cancellation));
			}
		}

		public Stream Stream {
			get {
				return _stream;
			}
			set {
				CancelCurrentDownload();
				// A fresh token source is stored, so the next Url or Stream assignment cancels
				// this load. The getter keeps returning the previous stream until this one is
				// applied.
				_cancellationTokenSource = new CancellationTokenSource();
				LoadFromStream(value, _cancellationTokenSource);
			}
		}

		/// <summary>
		/// The semaphore slot is released only inside the marshalled callback, after the result is
		/// applied or dropped. The cancellation is the one of the download or stream that gave this
		/// result, so a later URL or stream that replaces it does not affect this result's check.
		/// </summary>
		private async void LoadFromStream(Stream stream, CancellationTokenSource cancellation) {
			try {
				// A load cancelled while waiting for a slot disposes its stream and raises no
				// Loaded event.
				await Semaphore.WaitAsync(cancellation.Token);
			} catch(OperationCanceledException) {
				stream.DisposeIfNotNull();
				return;
			}
			SpriteFrameSheet frameSheet = null;
			if (stream != null) {
				frameSheet = CreateFrame(stream);
			}
			Game.Platform.GameThreadEnvironment.MarshalAsync(() => {
				// Removing the handler before the optional re-add below leaves at most one
				// subscription.
				_game.Platform.GraphicsDevice.DeviceReady -= OnGraphicsDeviceReady;

				// A cancelled result is disposed instead of shown, so a slower old download cannot
				// overwrite a newer image. A kept stream that a new one replaces is disposed.
				if(!cancellation.IsCancellationRequested) {
					if(stream != null) {
						if(_stream != stream) {
							_stream.DisposeIfNotNull();
						}
						_stream = stream;
						_game.Platform.GraphicsDevice.DeviceReady += OnGraphicsDeviceReady;
					}

					SpriteFrameSheetReference = frameSheet;
					Loaded(frameSheet != null);
				} else {
					frameSheet.DisposeIfNotNull();
					stream.DisposeIfNotNull();
				}
				Semaphore.Release();
			});
		}

		public event Action<bool> Loaded = ignored => {};

		private SpriteFrameSheet CreateFrame(Stream stream) {
			var tex = TextureReader.ReadTexture(stream, Game.Platform.GetMediaProvider(typeof(IImageProvider)) as IImageProvider, Game.Platform);
			if (tex != null) {
				return SpriteFrameSheet.Create(tex);
			}
			return null;
		}

		protected override void OnInitialize() {
			if (Size.IsZero && Parent != null) {
				Size = Parent.Size;
			}
			NormalSpriteRenderer.StretchMode = StretchMode.Fit;
			base.OnInitialize();
		}

		protected override void OnDeinitialize() {
			_game.Platform.GraphicsDevice.DeviceReady -= OnGraphicsDeviceReady;
			CancelCurrentDownload();
			SpriteFrameSheetReference = null;
			var tmp = _stream;
			if (tmp != null) {
				_stream = null;
				tmp.Dispose();
			}
			base.OnDeinitialize();
		}
	}
}
