/*
 * Table models that lay a flat list across a fixed number of columns. WrappedListModel reads cells
 * straight from the list by turning row and column into a list position, and raises change
 * notifications per cell. WrapSimpleListModel instead splits the list into row groups once, at
 * construction, so it does not see later edits to the source list.
 */
using Monosyne.MVC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYDENOR.Common.UI.ModelView
{
    public class WrappedListModel<T> : AbstractModel, IEnumerable<T>
    {
        private IList<T> _dataList;
        private readonly int _itemsPerRow;

        public WrappedListModel(IList<T> dataList, int itemsPerRow)
        {
            _dataList = dataList;
            _itemsPerRow = itemsPerRow;
        }

        public override int RowsCount
        {
            get
            {
                // Rows round up: 7 items at 3 per row give 2 full rows plus 1 partial row, so 3.
                int rows = _dataList.Count / _itemsPerRow;

                if (_dataList.Count % _itemsPerRow > 0)
                {
                    return rows + 1;
                }

                return rows;
            }
        }

        public override int ColumnsCount => _itemsPerRow;

        private int GetLinearIndex(Index index)
        {
            // Row-major position: row 2, column 1 with 3 per row is position 7.
            return index.Row * _itemsPerRow + index.Column;
        }

        public override Type TypeRole(Index index)
        {
            int linearIndex = GetLinearIndex(index);

            // Positions past the end, such as the empty cells of the last row, and null elements
            // report no type, so no view type is resolved for them.
            if (linearIndex >= _dataList.Count)
            {
                return null;
            }

            var item = _dataList[linearIndex];

            if (item == null)
            {
                return null;
            }

            return item.GetType();
        }

        public void Invalidate(Index index)
        {
            OnDataChanged(index, index);
        }

        public void Invalidate(T item)
        {
            int index = 0;

            for (int i = 0; i < _dataList.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(item, _dataList[i]))
                {
                    index = i;
                    break;
                }
            }

            // The list position is turned back into a cell: position 7 with 3 columns is row 2,
            // column 1.
            Index modelIndex = Index(index / ColumnsCount, index % ColumnsCount);
            OnDataChanged(modelIndex, modelIndex);
        }

        public void Update(IList<T> data)
        {
            // Replaces the list reference rather than copying it, then raises a change for the
            // whole model.
            _dataList = data;
            Invalidate();
        }

        protected override bool DoRemoveRows(int row, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Removes at the same position each time because later elements shift down into
                // it.
                _dataList.RemoveAt(row);
            }

            return true;
        }

        public override object Data(Index index)
        {
            if (index.Column < 0 || index.Column >= ColumnsCount)
            {
                throw new System.InvalidOperationException("Invalid column requested");
            }

            int linearIndex = GetLinearIndex(index);

            // Cells in the partly filled last row return null instead of indexing past the end of
            // the list.
            if (linearIndex >= _dataList.Count && linearIndex < _dataList.Count + _itemsPerRow)
            {
                return null;
            }

            return _dataList[linearIndex];
        }

        public override Index Index(int row, int column)
        {
            return new Index(this, row, column);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _dataList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class WrapSimpleListModel<T> : AbstractTableModel
    {
        private readonly List<IEnumerable<T>> _dataList;
        private int rows;
        private int columns;

        public WrapSimpleListModel(IList<T> dataList, int columns)
        {
            // The row count is fixed here: 7 items and 3 columns give ceiling(2.33) = 3.
            rows = (int)Math.Ceiling(dataList.Count / (double)columns);
            this.columns = columns;
            _dataList = SplitEnumerable(dataList, columns).ToList();
        }

        public override int ColumnsCount => columns;


        public override int RowsCount => rows;

        public override object Data(Index index)
        {
            // Copies the row group to a list on each call. The last group can be shorter than the
            // column count, so its missing cells return null.
            List<T> list = _dataList[index.Row].ToList();

            if (list.Count <= index.Column)
            {
                return null;
            }

            return list[index.Column];
        }


        public void Invalidate(Index index)
        {
            OnDataChanged(index, index);
        }

        public static IEnumerable<IEnumerable<TItem>> SplitEnumerable<TItem>(IEnumerable<TItem> enumerable, int groupSize)
        {
            var group = new List<TItem>(groupSize);

            foreach (var item in enumerable)
            {
                group.Add(item);

                if (group.Count == groupSize)
                {
                    // Yields the full group and then starts a new list, so groups already handed
                    // out are not changed by later items.
                    yield return group;

                    group = new List<TItem>(groupSize);
                }
            }
            // A trailing partial group is kept, which is why the last row may have fewer cells.
            if (group.Count != 0)
            {
                yield return group;
            }
        }
    }
}
