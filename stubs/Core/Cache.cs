// Replacement for Core's HTTP cache (Core cannot be had): one file per entry in a directory.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Core.Cache
{
    public class CacheManager
    {
        private readonly string _directory;
        private readonly object _lock = new object();

        public CacheManager(string directory)
        {
            _directory = directory;
            Directory.CreateDirectory(directory);
        }

        /// <summary>Lower-case hex MD5 of the URI: the same for every instance.</summary>
        public string CreateHash(string absoluteUri)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(absoluteUri))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>A fresh, seekable stream at position 0 over the entry, or null when there is none.</summary>
        public Stream Open(string hash)
        {
            var path = Path.Combine(_directory, hash);
            lock (_lock)
            {
                return File.Exists(path) ? new MemoryStream(File.ReadAllBytes(path), false) : null;
            }
        }

        /// <summary>Reads the whole content and keeps it under hash; Open finds it once the task completes.</summary>
        public async Task Store(HttpContent content, string hash)
        {
            var bytes = await content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var path = Path.Combine(_directory, hash);
            lock (_lock)
            {
                File.WriteAllBytes(path, bytes);
            }
        }
    }
}
