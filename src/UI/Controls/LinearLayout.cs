/*
 * Lays out its tracked children end to end along one axis from the origin, then sizes itself to
 * reach the last child's far corner. Layout runs once on initialization. Add, Remove and Insert
 * only change the child lists, so callers re-run Layout after changing children or their sizes.
 */
using System;
using System.Collections.Generic;
using Monosyne;
using Monosyne.Components;
using Monosyne.Scene.V2;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.UI.Controls {
	public class LinearLayout: SceneObject {
		public enum Direction {
			Horizontal,
			Vertical,
		};

		private readonly Direction _direction;

		/// <summary>
		/// Holds the layout order, kept separately from the scene's child list; Insert places a
		/// child here at the given index.
		/// </summary>
		private readonly List<SceneObject> _childs;

		public LinearLayout(Game game, Direction direction)
			: base(game) {
			_direction = direction;
			_childs = new List<SceneObject>();
		}

		public void Layout() {
			var position = Vector2D.Zero;
			foreach(var child in _childs) {
				if(_direction == Direction.Horizontal) {
					// Only the stacking axis is changed, and only when it is off by more than the
					// tolerance, so the other coordinate keeps its value.
					if(Math.Abs(child.TransformModel.Position.X - position.X) > Constants.ToleranceF) {
						child.TransformModel.Position = new Vector2D(position.X, child.TransformModel.Position.Y);
					}
					position.X += child.Size.Width;
				} else {
					if(Math.Abs(child.TransformModel.Position.Y - position.Y) > Constants.ToleranceF) {
						child.TransformModel.Position = new Vector2D(child.TransformModel.Position.X, position.Y);
					}
					position.Y += child.Size.Height;
				}
			}
			if(_childs.Count > 0) {
				// Widths 30, 50 and 20 put children at X 0, 30 and 80 and give a width of 100; the
				// height comes from the last child alone.
				var last = _childs[_childs.Count - 1];
				var size = new Size(
					(int)last.TransformModel.Position.X + last.Size.Width,
					(int)last.TransformModel.Position.Y + last.Size.Height);
				if(Size.Width != size.Width || Size.Height != size.Height) {
					Size = size;
				}
			} else {
				if(Size.Width != Size.Empty.Width || Size.Height != Size.Empty.Height) {
					Size = Size.Empty;
				}
			}
		}

		protected override void OnInitialize() {
			base.OnInitialize();
			Layout();
		}

		public void Add(SceneObject child) {
			AddChild(child);
			_childs.Add(child);
		}

		public void Remove(SceneObject child) {
			RemoveChild(child);
			_childs.Remove(child);
		}

		public void Insert(int index, SceneObject child) {
			AddChild(child);
			_childs.Insert(index, child);
		}

		public void RemoveAll(ComponentRemoveMode mode = ComponentRemoveMode.Dispose) {
			RemoveAllChildren(mode);
			_childs.Clear();
		}

		public int GetChildsCount() {
			return _childs.Count;
		}

		public Vector2D GetChildPosition(int i) {
			return _childs[i].TransformModel.Position;
		}

		public Size GetChildSize(int i) {
			return _childs[i].Size;
		}
	}
}
