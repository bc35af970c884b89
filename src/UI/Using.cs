/*
 * Gives a using block the factory's disposable only when condition is true, otherwise an empty
 * one.
 */
using System;
using Monosyne.Utils;

namespace SYDENOR.Common.UI
{
	public class Using
	{
		public static IDisposable Conditional(bool condition, Func<IDisposable> disposableFactory)
		{
			if (condition)
			{
				return disposableFactory();
			}
			return new DisposableSource(() => {});
		}
	}
}
