// Stand-in for the Monosyne engine's widgets (the engine cannot be had): text edit, button and a table fed through a data-view binding; nothing is drawn.
using System;
using System.Collections.Generic;
using Monosyne.MVC;

namespace Monosyne.Scene.V2.Widgets
{
    public enum EditedLineMode
    {
        Blink
    }

    public enum ResizeMode
    {
        Proportional
    }

    /// <summary>The line being edited and the hint shown while it is empty.</summary>
    public class EditedLine
    {
        public EditedLineMode Mode { get; set; }

        public string Text { get; set; }

        public string Watermark { get; set; }
    }

    public abstract class AbstractTextEdit : SceneObject
    {
        protected AbstractTextEdit(Game game)
            : base(game)
        {
        }

        public EditedLine EditedLine { get; } = new EditedLine();
    }

    /// <summary>Raises Clicked when tapped inside its Size (or on the host's Click()).</summary>
    public class Button : SceneObject
    {
        public Button(Game game)
            : base(game)
        {
            IsTouchable = true;
            TouchEvent += (sender, touch) =>
            {
                touch.Accept();
                Click();
            };
        }

        public event Action Clicked;

        /// <summary>Host side: a click, as a tap would make it.</summary>
        public void Click()
        {
            Clicked?.Invoke();
        }

        protected override void OnInitialize()
        {
            TouchableArea = new Rectangle(Vector2D.Zero, Size);
            base.OnInitialize();
        }
    }

    /// <summary>
    /// One cell per index of the model, made through the binding: DataTypeToItemType, then
    /// CreateContextByType (which reuses cached cells or calls CreateItemByType), then SetDataInternal.
    /// Cells with no item type (no data) stay empty. Every change notification of the model rebuilds
    /// the cells, handing the old ones back to the binding's cache.
    /// </summary>
    public class TableView : SceneObject
    {
        private readonly DataViewBinding _binding;
        private readonly List<ItemContext> _cells = new List<ItemContext>();
        private AbstractModel _model;

        public TableView(Game game, DataViewBinding binding)
            : base(game)
        {
            _binding = binding;
        }

        public int DefaultColumnWidth { get; set; }

        public ResizeMode DefaultRowResizeMode { get; set; }

        /// <summary>Host side: the model shown; setting it builds the cells.</summary>
        public AbstractModel Model
        {
            get { return _model; }
            set
            {
                if (_model != null)
                {
                    _model.Changed -= Rebuild;
                }
                _model = value;
                if (_model != null)
                {
                    _model.Changed += Rebuild;
                }
                Rebuild();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Model = null;
            }
            base.Dispose(disposing);
        }

        private void Rebuild()
        {
            _cells.ForEach(_binding.CacheItemContext);
            _cells.Clear();
            for (var row = 0; _model != null && row < _model.RowsCount; row++)
            {
                for (var column = 0; column < _model.ColumnsCount; column++)
                {
                    var index = _model.Index(row, column);
                    var itemType = _binding.DataTypeToItemType(_model.TypeRole(index), index);
                    if (itemType != null)
                    {
                        var cell = _binding.CreateContextByType(itemType, index);
                        _binding.SetDataInternal(cell.ScrollItem, index, _model.Data(index), 0);
                        _cells.Add(cell);
                    }
                }
            }
        }
    }
}
