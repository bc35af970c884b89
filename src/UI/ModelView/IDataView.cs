/*
 * Contract for a disposable scroll item that receives a data model and an integer tag.
 */
using Monosyne.MVC;
using System;

namespace SYDENOR.Common.UI.ModelView
{
    public interface IDataView<in TDataType> : IScrollItem, IDisposable
    {
        void SetData(TDataType model, int tag);
    }
}
