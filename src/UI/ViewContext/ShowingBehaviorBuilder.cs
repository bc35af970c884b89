/*
 * Collects animation options for a child shown in a view and assembles them into one disposable.
 * The constructor wraps the child in an animation object, and the option methods only set flags.
 * Show runs Build, which attaches scale, snapshot and fade in a fixed order and then adds the
 * animation object to whichever container the chain ends in. Disposing the result removes what was
 * added and ends each animation.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using Monosyne;
using Monosyne.Components;
using Monosyne.Ext.Scene;
using Monosyne.Scene.V2;
using Monosyne.Utils;
using SYDENOR.Common.UI.Controls;

namespace SYDENOR.Common.UI.ViewContext
{
    public class ShowingBehaviorBuilder
    {
        private readonly SceneObject _view;
        private readonly SceneObject _animationSceneObject;
        private readonly IFramePulse _framePulse;
        private bool _fade;
        private bool _snapshot;
        private bool _scale;
        private bool _scaleOut;
        private FadeSettings _fadeSettings;
        private ScaleSettings _scaleSettings;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public ShowingBehaviorBuilder(SceneObject view, SceneObject child)
        {
            _view = view;
            // Registered first so the animation object created here is torn down with the rest.
            _disposables.Add(ShowingBehaviorHelper.AnimationObject(view, child, out _animationSceneObject));
            _framePulse = _animationSceneObject.FramePulse;
        }

        public ShowingBehaviorBuilder Scale(ScaleSettings scaleSettings = null)
        {
            _scale = true;
            // Scale and ScaleOut share this field, so the last call decides the settings both use.
            _scaleSettings = scaleSettings;
            return this;
        }

        public ShowingBehaviorBuilder ScaleOut(ScaleSettings scaleSettings = null)
        {
            _scaleOut = true;
            _scaleSettings = scaleSettings;
            return this;
        }

        public ShowingBehaviorBuilder Fade(float fadeCoefficient = 1, bool animate = true)
        {
            // Starts from the default fade settings and overrides only the initial coefficient and
            // the animate switch.
            return Fade(new FadeSettings
            {
                InitialFadeCoefficient = fadeCoefficient, Animate = animate
            });
        }

        public ShowingBehaviorBuilder Fade(FadeSettings fadeSettings)
        {
            _fade = true;
            _fadeSettings = fadeSettings;
            return this;
        }

        public ShowingBehaviorBuilder Snapshot()
        {
            _snapshot = true;
            return this;
        }

        private void Build()
        {
            var backSnapshot = _view as SnapshotBackSceneObject;
            // Default way to place content: add it straight to the view and register its removal.
            var addContent = new Action<SceneObject>(c =>
            {
                _view.AddChild(c);
                _disposables.Add(new DisposableSource(() =>
                {
                    _view.RemoveChild(c);
                }));
            });

            if (_scale)
            {
                _disposables.Add(ShowingBehaviorHelper.Scale(_animationSceneObject, _framePulse, _scaleSettings));
            }

            if (_scaleOut)
            {
                _disposables.Add(ShowingBehaviorHelper.ScaleOut(_animationSceneObject, _framePulse, _scaleSettings));
            }

            // Snapshot applies only when the view is a SnapshotBackSceneObject; otherwise the flag
            // has no effect.
            if (_snapshot && backSnapshot != null)
            {
                _disposables.Add(ShowingBehaviorHelper.Snapshot(backSnapshot, out addContent));
            }

            if (_fade)
            {
                if (_snapshot && backSnapshot != null)
                {
                    // With a snapshot, the snapshot backdrop itself is faded, and content goes
                    // wherever the snapshot helper directs it.
                    _disposables.Add(ShowingBehaviorHelper.Fade(_view.Game, _framePulse, backSnapshot, _fadeSettings));
                }
                else
                {
                    // Keeps the previous placement so the fade object is placed there, while
                    // addContent now puts later content inside the fade object.
                    var addToParent = addContent;
                    FadeSceneObject fadeSo;
                    IDisposable fade = ShowingBehaviorHelper.Fade(_view.Game, _framePulse, out fadeSo, out addContent, _fadeSettings, ComponentRemoveMode.Dispose);
                    addToParent(fadeSo);
                    _disposables.Add(fade);
                }
            }

            // Done last so the animation object lands in the innermost container built above.
            addContent(_animationSceneObject);
            _disposables.Add(_animationSceneObject);
        }

        public IDisposable Show()
        {
            Build();
            // One composite releases all the collected parts together.
            return new CompositeDisposable(_disposables.ToArray());
        }
    }
}
