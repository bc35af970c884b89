/*
 * Contract for taking and releasing ownership of disposables; both methods return T, so a call can
 * be used inline.
 */
using System;
namespace SYDENOR.Common.UI
{
    public interface IDisposableOwner
    {
        T AddOwnerhip<T>(T obj) where T : IDisposable;
        T RemoveOwnership<T>(T obj) where T : IDisposable;
    }
}
