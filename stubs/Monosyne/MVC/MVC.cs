// Stand-in for the Monosyne engine's model-view classes (the engine cannot be had): models, cell indexes and the data-to-view binding.
using System;
using System.Collections.Generic;

namespace Monosyne.MVC
{
    public struct Index
    {
        public Index(AbstractModel model, int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }

        public int Column { get; }
    }

    /// <summary>A table of cells; views follow it through its change notifications.</summary>
    public abstract class AbstractModel
    {
        /// <summary>Raised after cells changed, after Invalidate and after rows were removed.</summary>
        internal event Action Changed;

        public abstract int RowsCount { get; }

        public abstract int ColumnsCount { get; }

        public abstract Index Index(int row, int column);

        public abstract object Data(Index index);

        /// <summary>The type of the cell's data; null for no data.</summary>
        public virtual Type TypeRole(Index index)
        {
            return Data(index)?.GetType();
        }

        /// <summary>Host side: removes count rows from row through DoRemoveRows; false when none were removed.</summary>
        public bool RemoveRows(int row, int count)
        {
            if (!DoRemoveRows(row, count))
            {
                return false;
            }
            Changed?.Invoke();
            return true;
        }

        /// <summary>A model that does not override this keeps its rows.</summary>
        protected virtual bool DoRemoveRows(int row, int count)
        {
            return false;
        }

        protected void OnDataChanged(Index from, Index to)
        {
            Changed?.Invoke();
        }

        protected void Invalidate()
        {
            Changed?.Invoke();
        }
    }

    public abstract class AbstractTableModel : AbstractModel
    {
        public override Index Index(int row, int column)
        {
            return new Index(this, row, column);
        }
    }

    public interface IScrollItem
    {
        Size ItemSize { get; }
    }

    /// <summary>A cell: the item made for one item type, reused through the binding's cache.</summary>
    public class ItemContext
    {
        internal ItemContext(Type itemType, IScrollItem scrollItem)
        {
            ItemType = itemType;
            ScrollItem = scrollItem;
        }

        internal Type ItemType { get; }

        public IScrollItem ScrollItem { get; }
    }

    /// <summary>
    /// Turns a cell's data into an item: DataTypeToItemType picks the item type, CreateContextByType
    /// takes a cached cell of that type or makes one with CreateItemByType, SetDataInternal fills it.
    /// </summary>
    public abstract class DataViewBinding
    {
        private readonly List<ItemContext> _cache = new List<ItemContext>();

        protected internal abstract Type DataTypeToItemType(Type type, Index index);

        protected internal abstract IScrollItem CreateItemByType(Type type);

        protected internal abstract void SetDataInternal(IScrollItem so, Index index, object data, int role);

        /// <summary>The size of an item made for data of that type.</summary>
        public virtual Size SizeHint(Index index, Type dataType)
        {
            var context = CreateContextByType(DataTypeToItemType(dataType, index), index);
            var size = context.ScrollItem.ItemSize;
            CacheItemContext(context);
            return size;
        }

        protected internal ItemContext CreateContextByType(Type itemType, Index index)
        {
            var cached = _cache.FindIndex(c => c.ItemType == itemType);
            if (cached < 0)
            {
                return new ItemContext(itemType, CreateItemByType(itemType));
            }
            var context = _cache[cached];
            _cache.RemoveAt(cached);
            return context;
        }

        protected internal void CacheItemContext(ItemContext context)
        {
            _cache.Add(context);
        }
    }
}
