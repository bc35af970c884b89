/*
 * Draws the lines of an IDebugDisplay as a text overlay pinned to the top-left of the current
 * projection. OnInitialize builds one TextLineRenderer per possible line, all sharing a glyph map
 * loaded from the settings' FontPath, and a vertex-colour effect. Draw then reuses those renderers
 * every frame, stacking lines downward by each one's measured height. OnInitialize must run before
 * Draw, because Draw indexes the renderer array and pushes the effect.
 */
using SYDENOR.Common.DebugInfo;
using Monosyne;
using Monosyne.Ext;
using Monosyne.Content;
using Monosyne.Graphics;
using Monosyne.Graphics.States;
using Monosyne.Renderers;
using Monosyne.Scene.V2;
using Monosyne.Text;

namespace SYDENOR.Common
{
    public class DebugConsoleComponent : SceneObject
    {
        private readonly IDebugDisplay _debugDisplay;
        private readonly IContentManager _contentManager;
        private readonly DebugConsoleSettings _settings;
        private Effect _effect;
        private TextLineRenderer[] _lineRenderers;

        public IDebugDisplay DebugDisplay
        {
            get { return _debugDisplay; }
        }

        public DebugConsoleComponent(Game game, IDebugDisplay debugDisplay, IContentManager contentManager, DebugConsoleSettings settings) : base(game)
        {
            _debugDisplay = debugDisplay;
            _contentManager = contentManager;
            _settings = settings;
        }

        protected override void OnInitialize()
        {
            // Allocating MaxLines renderers up front lets Draw reuse them instead of creating
            // objects every frame.
            _lineRenderers = new TextLineRenderer[_debugDisplay.MaxLines];
            var glyphMap = _contentManager.Load<AbstractGlyphMap>(_settings.FontPath);
            for (var i = 0; i < _lineRenderers.Length; i++)
            {
                _lineRenderers[i] = new TextLineRenderer
                {
                    LetterSpacing = 1,
                    UseKerning = false,
                    UseAdvance = true,
                    GlyphMap = glyphMap
                };
            }

            // The effect is built once and pushed together with alpha blending around the text in
            // Draw.
            _effect = new VertexColor(RenderSupport);
        }

        public override void Draw(GameTime time, RenderSupport renderSupport)
        {
            // This push and the PopStates call below bracket only the text, so the blend state and
            // effect are no longer active when base.Draw renders children.
            renderSupport.BatchStateManager.PushStates(RenderSupport.BlendStatesManager.AlphaBlend, _effect);

            var lines = _debugDisplay.GetDebugLines();
            // Starting from the projection's top-left keeps the console at the visible corner when
            // the projection changes.
            var point = Game.GetCurrentProjection().GetLeftTop();
            // Assumes GetDebugLines never returns more than MaxLines entries, otherwise
            // _lineRenderers[i] throws.
            for (var i = 0; i < lines.Count; i ++)
            {
                var line = lines[i];
                var renderer = _lineRenderers[i];
                renderer.Text = line.Text;
                renderer.Draw(point, Vector2D.Zero, Matrix2D.Identity, line.Color, renderSupport.QuadBatch);

                // Advancing by the rendered height stacks the lines; for example, three lines of
                // height 12 start at top, top+12 and top+24.
                point.Y += renderer.TextBounds.Height;
            }

            renderSupport.BatchStateManager.PopStates();

            base.Draw(time, renderSupport);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
