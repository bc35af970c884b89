/*
 * Keeps the game's 2D projection and full-screen viewport in step with the display and a chosen
 * orientation, and raises events when either changes. The constructor picks the orientation from
 * the current display size, sets the projection from that orientation's coordinate system, then
 * sets the viewport. Later display mode changes only refresh the viewport. Setting Orientation
 * tells the platform at once but applies the new coordinate system on the next frame. Both update
 * methods compare against the game's current state and rebuild and notify only when they differ.
 * Dispose detaches the display mode handler.
 */
using Monosyne.Ext;
using Monosyne;
using Monosyne.Platform;
using Monosyne.Graphics;
using System;
using Monosyne.Graphics.States;
using SYDENOR.Common.Logging;
using XLog;

namespace SYDENOR.Common.Screen {
	internal static class GameOrientationExtensions {
		/// <summary>
		/// Any value other than Portrait maps to Landscape.
		/// </summary>
		public static ScreenOrientation AsScreenOrientation(this GameOrientation orientation) {
			return orientation == GameOrientation.Portrait ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;
		}

		/// <summary>
		/// Square sizes count as portrait: 800x800 gives Portrait, while 801x800 gives Landscape.
		/// </summary>
		public static GameOrientation SuggestedOrientation(this Size size) {
			return size.Width <= size.Height ? GameOrientation.Portrait : GameOrientation.Landscape;
		}
	}

	public class ScreenManager: IDisposable {
		private static readonly Logger Log = LogManager.Default.GetLogger("ScreenManager");

		private readonly Game _game;
		private GameOrientation _orientation;
		private RasterizerContext _rasterizerState;

		/// <summary>
		/// Each event starts with an empty handler, so it can be raised without a null check.
		/// </summary>
		public event Action<GameOrientation> OrientationChanged = (a) => {};
		public event Action<Rectangle> CoordinateSystemChanged = (a) => {};
		public event Action<RectangleF> ProjectionChanged = (a) => {};
		public event Action<ViewPort> ViewPortChanged = (a) => {};
		public readonly ScreenSettings Settings;

		public ScreenManager(Game game, ScreenSettings settings) {
			_game = game;
			Settings = settings;
			var screenMode = game.GameView.CurrentDisplayMode;
			_orientation = screenMode.Size.SuggestedOrientation();
			// Runs before the viewport update, because that update builds its viewport from the
			// game's current projection.
			UpdateProjectionState(CoordinateSystem);
			UpdateRasterizerState(screenMode.Size);
			game.GameView.DisplayModeChange += OnDisplayModeChanged;
		}

		public Rectangle CoordinateSystem {
			get {
				return _orientation == GameOrientation.Portrait ? Settings.PortraitCoordinateSystem : Settings.LandscapeCoordinateSystem;
			}
		}

		public GameOrientation Orientation {
			get {
				return _orientation;
			}
			set {
				SetOrientation(value);
			}
		}

		public void Dispose() {
			_game.GameView.DisplayModeChange -= OnDisplayModeChanged;
		}

		void OnDisplayModeChanged(DisplayMode displayMode) {
			Log.Info(LogCategory.UiEngine, string.Format("Display mode changed: {0}", displayMode));
			UpdateRasterizerState(displayMode.Size);
		}

		private void SetOrientation(GameOrientation orientation) {
			Log.Debug(LogCategory.UiEngine, string.Format("SetOrientation[orientation:{0}]", orientation));
			SetSupportedOrientation(orientation);
			// Only the platform's supported orientation changes now; the coordinate system,
			// projection and events follow on the next frame.
			_game.ExecuteOnNextFrame(() => UpdateGameOrientation(orientation));
		}

		private void SetSupportedOrientation(GameOrientation orientation) {
			Log.Debug(LogCategory.UiEngine, string.Format("SetSupportedOrientation[orientation:{0}]", orientation));
			_game.GameView.SupportedOrientation = orientation.AsScreenOrientation();
		}

		private void UpdateGameOrientation(GameOrientation orientation) {
			Log.Debug(LogCategory.UiEngine, string.Format("UpdateOrientation[orientation:{0}]", orientation));
			// The projection is updated before the events fire, so handlers see the new
			// projection. The viewport is refreshed even when the orientation is unchanged.
			if (orientation != _orientation) {
				_orientation = orientation;
				UpdateProjectionState(CoordinateSystem);
				Log.Debug(LogCategory.UiEngine, string.Format("CoordinateSystemChanged[coordinateSystem:{0}]", CoordinateSystem));
				CoordinateSystemChanged(CoordinateSystem);
				Log.Debug(LogCategory.UiEngine, string.Format("OrientationChanged[orientation:{0}]", orientation));
				OrientationChanged(orientation);
			}
			UpdateRasterizerState(_game.GameView.CurrentDisplayMode.Size);
		}

		private void UpdateRasterizerState(Size screenSize) {
			Log.Debug(LogCategory.UiEngine, string.Format("UpdateViewPort[screenSize:{0}]", screenSize));
			// The viewport spans the whole screen from the origin and is fitted to the current
			// projection with AspectMode.Auto. A new rasterizer context is built and made the
			// default only when this viewport differs from the current one.
			var viewPort = ViewPort.CreateViewPort(0, 0, screenSize.Width, screenSize.Height,
				_game.GetCurrentProjection(), AspectMode.Auto);
			if (!viewPort.Equals(_game.GetCurrentViewPort())) {
				var desc = new RasterizerContextDescription {
					ViewPort = viewPort,
					ViewPortEnable = true
				};
				_rasterizerState = _game.RenderSupport.RasterizerContextBuilder.Build(desc);
				_game.RenderSupport.DefaultRasterizerContext = _rasterizerState;
				Log.Debug(LogCategory.UiEngine, string.Format("ViewPortChanged[viewPort:{0}]", viewPort));
				ViewPortChanged(viewPort);
			}
		}

		private void UpdateProjectionState(Rectangle coordinateSystem) {
			Log.Debug(LogCategory.UiEngine, string.Format("UpdateProjectionState[coordinateSystem:{0}]", coordinateSystem));
			var projection = coordinateSystem.ToRectangleF();
			if (!projection.Equals(_game.GetCurrentProjection())) {
				var desc = ProjectionDescription.TwoDimensional(projection);
				_game.RenderSupport.DefaultProjectionState = _game.Platform.GraphicsDevice.CreateState<ProjectionState>(desc);
				Log.Debug(LogCategory.UiEngine, string.Format("ProjectionChanged[projection:{0}]", projection));
				ProjectionChanged(projection);
			}
		}

		public Size NormalizedScreenSize {
			get {
				// Gives the width in a space whose height is ResolutionHeight, keeping the
				// coordinate system's aspect: a 1080x1920 system with ResolutionHeight 960 gives
				// scale 2 and size 540x960.
				var scale = (float) CoordinateSystem.Height / Settings.ResolutionHeight;
				return new Size((int)Math.Round(CoordinateSystem.Width / scale), Settings.ResolutionHeight);
			}
		}
	}
}
