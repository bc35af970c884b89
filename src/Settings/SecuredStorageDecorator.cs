/*
 * Exposes a plain IKeyValueStorage as an ISecureKeyValueStorage by forwarding each call, with its
 * arguments and result, unchanged to the wrapped storage. It adds no behaviour of its own, so
 * reads, writes, removals and clearing act directly on that storage.
 */
using Core.Settings;
using System.Collections.Generic;

namespace SYDENOR.Common.Settings
{
	public class SecuredStorageDecorator : ISecureKeyValueStorage
	{
		private readonly IKeyValueStorage _storage;

		public SecuredStorageDecorator(IKeyValueStorage storage)
		{
			_storage = storage;
		}

		public T Get<T>(string key, T defaultValue)
		{
			return _storage.Get(key, defaultValue);
		}

		public bool TryGet<T>(string key, out T value)
		{
			return _storage.TryGet(key, out value);
		}

		public void Put<T>(string key, T value)
		{
			_storage.Put(key, value);
		}

		public void Clear()
		{
			_storage.Clear();
		}

		public bool IsSet<T>(string key)
		{
			return _storage.IsSet<T>(key);
		}

		public void Remove(string key)
		{
			_storage.Remove(key);
		}

		public IList<string> GetAllKeys()
		{
			return _storage.GetAllKeys();
		}
	}
}
