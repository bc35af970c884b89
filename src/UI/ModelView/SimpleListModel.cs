/*
 * A single-column WrappedListModel that shows one list element per row.
 */
using System.Collections.Generic;

namespace SYDENOR.Common.UI.ModelView
{
    public class SimpleListModel<T> : WrappedListModel<T>
    {
        public SimpleListModel(IList<T> dataList) : base(dataList, 1)
        {
        }
    }
    
}
