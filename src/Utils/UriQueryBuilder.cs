/*
 * Builds a URI string by appending name=value pairs to a base URI: the first pair gets "?" and
 * each later one "&", whatever the base already contains. Only values are escaped; names are
 * inserted as given.
 */
using System;
using System.Text;

namespace SYDENOR.Common.Utils
{
    public class UriQueryBuilder
    {
        private readonly StringBuilder _stringBuilder;
        private bool _hasArguments;

        public UriQueryBuilder(string baseUri)
        {
            _stringBuilder = new StringBuilder(baseUri);
        }

        public UriQueryBuilder AppendArgument(string name, string value)
        {
            if (!_hasArguments)
            {
                _stringBuilder.Append("?");
                _hasArguments = true;
                _stringBuilder.AppendFormat("{0}={1}", name, Escape(value));
            }
            else
            {
                _stringBuilder.AppendFormat("&{0}={1}", name, Escape(value));
            }

            return this;
        }

        public UriQueryBuilder AppendArgument(string name, object value)
        {
            // value must not be null, since ToString is called on it.
            return AppendArgument(name, value.ToString());
        }

        public UriQueryBuilder AppendArgumentIf(bool condition, string name, object value)
        {
        	// ToString runs only when condition is true, so a null value is fine when it is false.
        	if (condition)
        		return AppendArgument(name, value.ToString());
        	return this;
        }

        public string Build()
        {
            return _stringBuilder.ToString();
        }

        public override string ToString()
        {
            return Build();
        }

        private string Escape(string fragment)
        {
            // Null, empty and whitespace-only values become empty, giving "name="; others go
            // through Uri.EscapeDataString, so a space becomes %20.
            if (string.IsNullOrWhiteSpace(fragment))
                return String.Empty;

            return Uri.EscapeDataString(fragment);
        }
    }
}
