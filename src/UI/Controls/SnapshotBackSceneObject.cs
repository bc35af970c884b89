/*
 * Stacks views so that only the top one is drawn live, while those beneath it are rendered once
 * into a texture and shown as a still image. Inside an internal root, a render-target object (draw
 * order 0) holds the frozen views, a texture object (1) shows its output, and a container (2)
 * holds the live top view. AddView freezes the current top view and makes the new one live.
 * RemoveView drops the top view and brings the most recently frozen one back. Other children added
 * directly get draw orders above the root, which are restored when they are removed.
 */
using System.Collections.Generic;
using System.Linq;
using Monosyne;
using Monosyne.Components;
using Monosyne.Ext;
using Monosyne.Scene.V2;
using SYDENOR.Common.Logging;
using XLog;

namespace SYDENOR.Common.UI.Controls {
	public class SnapshotBackSceneObject: SceneObject {
		private static readonly Logger Log = LogManager.Default.GetLogger("SnapshotBackSceneObject");

		private readonly SceneObject _root;
		private readonly SnapshotRenderTargetSceneObject _rtso;
		private readonly TextureSceneObject _tso;
		private readonly SceneObject _lastContainer;
		private SceneObject _last;
		/// <summary>
		/// Holds root draw orders saved by AddView and restored in reverse order by RemoveView, one
		/// entry per frozen view.
		/// </summary>
		private readonly Stack<int> _rootDrawOrder;
		private readonly Dictionary<GameComponent, int> _childrenDrawOrder;
		/// <summary>
		/// The highest draw order handed out so far; it is reset to the root's draw order once the
		/// root is the only child left.
		/// </summary>
		private int _maxDrawOrder;

		public SnapshotBackSceneObject(Game game)
			: base(game) {
			_rootDrawOrder = new Stack<int>();
			_childrenDrawOrder = new Dictionary<GameComponent, int>();
			_root = new SceneObject(game);
			AddChild(_root);

			var projection = game.GetCurrentProjection().ToRectangle();
			_rtso = new SnapshotRenderTargetSceneObject(game) {
				DrawOrder = 0,
				Width = projection.Width,
				Height = projection.Height,
				Renderer = {
					CoordinateSystem = projection
				}
			};
			// The handler runs only when a texture is ready, after _tso has been assigned below,
			// so reading _tso inside it finds that object.
			_rtso.Renderer.TextureReady += texture => {
				_tso.TextureRenderer.Texture = texture;
			};
			_root.AddChild(_rtso);
			_tso = new TextureSceneObject(game) {
				DrawOrder = 1,
				TransformModel = {
					Position = new Vector2D(projection.Left, projection.Top)
				},
				Visible = false,
				Active = false
			};
			_root.AddChild(_tso);

			_lastContainer = new SceneObject(game) { DrawOrder = 2 };
			_root.AddChild(_lastContainer);
		}

		public TextureSceneObject Texture {
			get { return _tso; }
		}

		public void Reset() {
			// Re-reads the current projection so the render target size, its coordinate system and
			// the texture position match it, then rebuilds both objects.
			var projection = Game.GetCurrentProjection().ToRectangle();
			_rtso.Width = projection.Width;
			_rtso.Height = projection.Height;
			_rtso.Renderer.CoordinateSystem = projection;
			_tso.TransformModel.Position = new Vector2D(projection.Left, projection.Top);
			_tso.ReInitialize();
			_rtso.ReInitialize();
		}

		protected override void OnChildAdded(SceneObject component) {
			base.OnChildAdded(component);
			if (component == _root) {
				return;
			}
			_childrenDrawOrder[component] = component.DrawOrder;
			// Example: with _maxDrawOrder at 0, a directly added child gets draw order 1, and its
			// own value is kept for restoring on removal.
			component.DrawOrder = ++_maxDrawOrder;
		}

		protected override void OnChildRemoved(SceneObject component, ComponentRemoveMode mode) {
			base.OnChildRemoved(component, mode);
			if (component == _root) {
				return;
			}
			if (_childrenDrawOrder.ContainsKey(component)) {
				component.DrawOrder = _childrenDrawOrder[component];
				_childrenDrawOrder.Remove(component);
			}
			if (Children.Count == 1) {
				_maxDrawOrder = _root.DrawOrder;
			}
		}

		public void AddView(SceneObject child) {
			// The current top view moves from the live container into the render target, so it is
			// drawn into the snapshot. The root is raised above directly added children only when
			// there are any.
			if (_last != null) {
				_lastContainer.RemoveChild(_last, ComponentRemoveMode.Detach);
				_rtso.AddChild(_last);
				_tso.Visible = _tso.Active = true;
				_rootDrawOrder.Push(_root.DrawOrder);
				if (Children.Count > 1) {
					_root.DrawOrder = ++_maxDrawOrder;
				}
			}
			_last = child;
			_lastContainer.AddChild(_last);
		}

		public void RemoveView(SceneObject child, ComponentRemoveMode mode = ComponentRemoveMode.Dispose) {
			if (_last == null) {
				Log.Warn(LogCategory.UiEngine | LogCategory.Delete, string.Format("{0}: RemoveView: _last == null", Id));
				return;
			}
			// A view other than the top one can be removed only if it is frozen in the render
			// target; otherwise this throws.
			if (_last != child) {
				Log.Error(LogCategory.UiEngine | LogCategory.Delete, string.Format("{0}: RemoveView: only last child can be removed! _last is {1}, child is {2}", Id, _last.GetType().FullName, child.GetType().FullName));
				var frozenChild = _rtso.Children.FirstOrDefault(c => c == child);
				if (frozenChild == null) {
					throw new System.InvalidOperationException(string.Format("{0}: RemoveView: Only last child can be removed. _last is {1}, child is {2}. Tried to remove not last child, but it was not found", Id, _last.GetType().FullName, child.GetType().FullName));
				}
				Log.Error(string.Format("{0}: RemoveView: removing not last child {1}, _last is still {2}", Id, child.GetType().FullName, _last.GetType().FullName));
				_rtso.RemoveChild(frozenChild, mode);
				_tso.Visible = _tso.Active = _rtso.Children.Count > 0;
				return;
			}
			_lastContainer.RemoveChild(_last, mode);
			// The last frozen view becomes live again, and the root's draw order saved by its
			// AddView is popped.
			if (_rtso.Children.Count > 0) {
				var newLast = _rtso.Children[_rtso.Children.Count - 1];
				_rtso.RemoveChild(newLast, ComponentRemoveMode.Detach);
				_tso.Visible = _tso.Active = _rtso.Children.Count > 0;
				_root.DrawOrder = _rootDrawOrder.Pop();
				if (Children.Count == 1) {
					_maxDrawOrder = _root.DrawOrder;
				}
				_last = newLast;
				_lastContainer.AddChild(_last);
			} else {
				_last = null;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				Log.Info(LogCategory.UiEngine | LogCategory.Dispose, string.Format("{0}: Disposing...", Id));
			}
			base.Dispose(disposing);
		}
	}

	public class SnapshotRenderTargetSceneObject: RenderTargetSceneObject {
		private enum State {
			Default,
			Pending,
			Drawing
		}

		/// <summary>
		/// Adding or removing a child, or the graphics device becoming ready, sets Pending. The
		/// next frame pulse activates rendering for one frame, and the pulse after that deactivates
		/// it and raises Drawn. Several changes within one frame give a single render.
		/// </summary>
		private State _state;

		public SnapshotRenderTargetSceneObject(Game game)
			: base(game) {
			Active = false;
			Game.FramePulse.FramePulsate += OnFramePulsate;
			Game.Platform.GraphicsDevice.DeviceReady += OnGraphicsDeviceReady;
		}

		private void OnGraphicsDeviceReady() {
			_state = State.Pending;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				Game.FramePulse.FramePulsate -= OnFramePulsate;
				Game.Platform.GraphicsDevice.DeviceReady -= OnGraphicsDeviceReady;
			}
			base.Dispose(disposing);
		}

		protected override void OnChildAdded(SceneObject component) {
			base.OnChildAdded(component);
			_state = State.Pending;
		}

		protected override void OnChildRemoved(SceneObject component, ComponentRemoveMode mode) {
			base.OnChildRemoved(component, mode);
			_state = State.Pending;
		}

		public event System.Action Drawn = () => {};

		private void OnFramePulsate(float elapsed) {
			if (_state == State.Pending) {
				Active = true;
				_state = State.Drawing;
			} else {
				Active = false;
				if (_state == State.Drawing) {
					Drawn();
					_state = State.Default;
				}
			}
		}
	}
}
