/*
 * Maps model data types to row views for a scroll table. Bind pairs a data type with a view type
 * and a typed setter, and RegisterViewFactory supplies a constructor keyed by that view type. The
 * binding resolves a row's data type to its view type, builds the view through the matching
 * factory and pushes data into it through the stored setter, so a data type needs both calls
 * before it can render.
 */
using System;
using System.Collections.Generic;
using Monosyne;
using Monosyne.MVC;

namespace SYDENOR.Common.UI.ModelView
{
    public class DataViewBindingEx : DataViewBinding
    {
        private readonly Dictionary<Type, Type> _dataTypeToViewType = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, Func<IScrollItem>> _viewFactory = new Dictionary<Type, Func<IScrollItem>>();
        private readonly Dictionary<Type, Action<IScrollItem, object, int>> _dataViewBinding = new Dictionary<Type, Action<IScrollItem, object, int>>();
        private readonly Dictionary<Type, Size> _sizeHints = new Dictionary<Type, Size>();

        public void Bind<TDataType, TViewType>() where TViewType : IDataView<TDataType>
        {
            var dataType = typeof(TDataType);
            var viewType = typeof(TViewType);
            // Dictionary.Add throws if Bind is called a second time for the same data type.
            _dataTypeToViewType.Add(dataType, viewType);
            // The lambda keeps the generic types so later untyped calls can cast back; a view or
            // data object of another type fails the cast.
            _dataViewBinding.Add(dataType, (view, o, tag) => ((TViewType) view).SetData((TDataType) o, tag));
        }

        public void RegisterViewFactory<TViewType>(Func<TViewType> viewFactoryFunc) where TViewType : IScrollItem
        {
            Type viewType = typeof(TViewType);
            _viewFactory.Add(viewType, () => viewFactoryFunc());
        }

        protected override Type DataTypeToItemType(Type type, Index index)
        {
            Type resType;
            return type != null && _dataTypeToViewType.TryGetValue(type, out resType) ? resType : null;
        }

        protected override IScrollItem CreateItemByType(Type type)
        {
            Func<IScrollItem> factoryFunc;
            return _viewFactory.TryGetValue(type, out factoryFunc) ? factoryFunc() : null;
        }

        protected override void SetDataInternal(IScrollItem so, Index index, object data, int role)
        {
            // Lookup uses the exact runtime type, so an instance of a subclass of a bound type is
            // not set.
            Type dataType = data.GetType();
            Action<IScrollItem, object, int> setDataFunc;

            if (_dataViewBinding.TryGetValue(dataType, out setDataFunc))
            {
                setDataFunc(so, data, role);
            }
        }

        public override Size SizeHint(Index index, Type dataType)
        {
            if (dataType == null)
            {
                return Size.Empty;
            }

            Size size;
            if (_sizeHints.TryGetValue(dataType, out size))
            {
                return size;
            }

            // The first request for a data type builds a real item to read its ItemSize, caches
            // that size, and passes the context to CacheItemContext instead of discarding it.
            var ctx = CreateContextByType(DataTypeToItemType(dataType, index), index);
            size = ctx.ScrollItem.ItemSize;
            _sizeHints[dataType] = size;
            CacheItemContext(ctx);
            return size;
        }
    }
}
