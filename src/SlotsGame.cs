/*
 * Provides an abstract base game that wires together resources, screen scaling, touch gesture
 * translation and navigation. The constructor records the creation time, sets the timer pulser and
 * creates the NavigationStack. OnInitialize then builds the subclass's resource manager, the
 * screen settings that need its coordinate height, and the gesture translator, in that order. It
 * then hooks viewport, projection and display-mode events so the translator keeps mapping touches
 * into the current screen space. Translated gestures reach the subclass through OnTranslated,
 * which is detached while paused and reattached on resume.
 */
using System;
using Monosyne;
using Monosyne.Ext;
using Monosyne.Graphics;
using Monosyne.Graphics.States;
using Monosyne.Input;
using Monosyne.Platform;
using Monosyne.Threading;
using SYDENOR.Common.EventStreaming;
using SYDENOR.Common.Resources;
using SYDENOR.Common.Screen;


namespace SYDENOR.Common
{
    public abstract class SlotsGame : Game
    {
        /// <summary>
        /// Set once from the local clock when the game object is constructed.
        /// </summary>
        public readonly DateTime GameCreateTime;

        public IEventStreaming EventStreaming { get; private set; }

        public IResourceManager ResourceManager { get; private set; }

        public GesturesTranslator TouchTranslator { get { return _touchTranslator; } }

        public Navigator Navigator;

        private GesturesTranslator _touchTranslator;

        /// <summary>
        /// Tracks whether OnTranslated is attached to Translated, so Pause and Resume neither
        /// detach it twice nor attach it twice.
        /// </summary>
        private bool _subscribed;

        public readonly NavigationStack NavigationStack;

        protected abstract IResourceManager CreateResourceManager();

        protected abstract void OnTranslated(Monosyne.Events.Event @event);

        public ScreenSettings ScreenSettings{ get { return _screenSettings; } }

        public ScreenManager ScreenManager{ get { return _screenManager; } }

        private ScreenSettings _screenSettings;

        private ScreenManager _screenManager;

        protected SlotsGame(IPlatform platform) : base(platform)
        {
            GameCreateTime = DateTime.Now;
            GameTimer.SetDefaultPulser(FramePulse);
            NavigationStack = new NavigationStack();
        }

        protected override void OnInitialize()
        {
            // Order matters: the screen settings read ResourceManager.CoordinateSystemHeight, and
            // the screen manager must exist before its events are hooked below.
            InitializeResources();
            InitializeScreenSettings();
            InitializeTouches();

            _screenManager.ViewPortChanged += OnViewPortChanged;
            _screenManager.ProjectionChanged += OnProjectionChanged;

            Platform.GameView.DisplayModeChange += GameViewOnDisplayModeChange;

            Navigator = new Navigator(this);
            EventStreaming = new EventStreamingService();

            // Subscribing last means OnTranslated cannot be called before Navigator and
            // EventStreaming are assigned.
            SubscribeOnTouches();
        }

        private void InitializeResources()
        {
            ResourceManager = CreateResourceManager();
        }

        private void InitializeScreenSettings()
        {
            _screenSettings = new ScreenSettings(GameView.CurrentDisplayMode, ResourceManager.CoordinateSystemHeight);
            _screenManager = new ScreenManager(this, _screenSettings);

            _screenManager.Orientation = GameOrientation.Landscape;
        }

        /// <summary>
        /// The translator starts with the default projection and viewport; later changes reach it
        /// through OnViewPortChanged, OnProjectionChanged and GameViewOnDisplayModeChange.
        /// </summary>
        public void InitializeTouches()
        {
            _touchTranslator = new GesturesTranslator(Platform.TouchPanel, Platform.GameThreadEnvironment.SynchronizationContext,
                RenderSupport.DefaultProjectionState.Description.ParallelProjection,
                RenderSupport.DefaultRasterizerContext.ViewPort);
        }

        protected void GameViewOnDisplayModeChange(DisplayMode mode)
        {
            // Rebuilds the default rasterizer context so its viewport covers the new display size
            // with the projection fitted uniformly. It then gives that viewport to the translator
            // so touch coordinates follow what is drawn.
            RenderSupport.DefaultRasterizerContext = RenderSupport.RasterizerContextBuilder.Build(new RasterizerContextDescription
            {
                ViewPort = ViewPort.CreateViewPort(0, 0, mode.Width, mode.Height, RenderSupport.DefaultProjectionState.Description.ParallelProjection, AspectMode.UniformToFit),
                ViewPortEnable = true
            });
            _touchTranslator.ViewPort = RenderSupport.DefaultRasterizerContext.ViewPort;
        }

        protected void SubscribeOnTouches()
        {
            _touchTranslator.GesturesGroup.LongTap.Retain();
            _touchTranslator.GesturesGroup.Swipe.Retain();
            _touchTranslator.GesturesGroup.Tap.Retain();

            _subscribed = true;
            _touchTranslator.Translated += OnTranslated;
        }

        public override void Pause()
        {
            // The null check covers a pause that arrives before OnInitialize has created the
            // translator.
            if (_touchTranslator != null && _subscribed)
            {
                _subscribed = false;
                _touchTranslator.Translated -= OnTranslated;
            }
            base.Pause();
        }

        public override void Resume()
        {
            // This mirrors Pause, which detaches before calling base.Pause: here the base resumes
            // first and the handler is reattached afterwards.
            base.Resume();
            if (_touchTranslator != null && !_subscribed)
            {
                _subscribed = true;
                _touchTranslator.Translated += OnTranslated;
            }
        }

        protected override void OnRenderFrame(GameTime time, RenderSupport renderSupport)
        {
            // Clears the colour, depth and stencil planes every frame before the base class
            // renders the scene.
            GraphicsDevice.Clear(ClearPlane.Color | ClearPlane.Depth | ClearPlane.Stencil, Color.Black, 0f, 0);
            base.OnRenderFrame(time, renderSupport);
        }

        private void OnViewPortChanged(ViewPort viewPort)
        {
            // Keeps the translator's viewport in step with the screen manager.
            TouchTranslator.ViewPort = viewPort;
        }

        private void OnProjectionChanged(RectangleF projection)
        {
            // The projection rectangle becomes the translator's coordinate system, so translated
            // touches use the same units as the scene.
            TouchTranslator.CoordinateSystem = projection;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are detached before the screen manager is disposed, so it cannot call
                // back into a game that is being torn down.
                _screenManager.ViewPortChanged -= OnViewPortChanged;
                _screenManager.ProjectionChanged -= OnProjectionChanged;
                _screenManager.Dispose();

                Platform.GameView.DisplayModeChange -= GameViewOnDisplayModeChange;

                _touchTranslator.DisposeIfNotNull();
            }
            base.Dispose(disposing);
        }
    }
}
