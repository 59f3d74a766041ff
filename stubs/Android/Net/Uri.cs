// Stand-in for Android.Net.Uri: an immutable URI reference, parsed as android.net.Uri parses
// (scheme, authority, path, query, fragment; the parts are decoded on reading).
using System.Collections.Generic;
using System.Text;

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;
        private readonly string scheme;
        private readonly string authority;
        private readonly string encodedPath;
        private readonly string query;
        private readonly string fragment;

        private Uri(string text)
        {
            this.text = text;
            string rest = text;
            int hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                fragment = rest.Substring(hash + 1);
                rest = rest.Substring(0, hash);
            }
            int colon = rest.IndexOf(':');
            if (colon > 0 && rest.IndexOfAny(new[] { '/', '?' }, 0, colon) < 0)
            {
                scheme = rest.Substring(0, colon);
                rest = rest.Substring(colon + 1);
                if (!rest.StartsWith("/"))
                {
                    // Opaque, as mailto:someone; it has no authority, path or query.
                    return;
                }
            }
            if (rest.StartsWith("//"))
            {
                int end = rest.IndexOfAny(new[] { '/', '?' }, 2);
                if (end < 0)
                {
                    end = rest.Length;
                }
                authority = rest.Substring(2, end - 2);
                rest = rest.Substring(end);
            }
            int question = rest.IndexOf('?');
            if (question >= 0)
            {
                query = rest.Substring(question + 1);
                rest = rest.Substring(0, question);
            }
            encodedPath = rest;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>A file:// URI of the file's absolute path, encoded as Uri.fromFile does.</summary>
        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + Encode(file.AbsolutePath, "/"));
        }

        public string Scheme => scheme;

        public string Authority => Decode(authority);

        public string Path => Decode(encodedPath);

        public string Query => Decode(query);

        public IList<string> PathSegments
        {
            get
            {
                var segments = new List<string>();
                foreach (string part in (encodedPath ?? string.Empty).Split('/'))
                {
                    if (part.Length > 0)
                    {
                        segments.Add(Decode(part));
                    }
                }
                // A new, modifiable list is built on each read, while Android's list is
                // unmodifiable.
                return segments;
            }
        }

        public string LastPathSegment
        {
            get
            {
                IList<string> segments = PathSegments;
                return segments.Count == 0 ? null : segments[segments.Count - 1];
            }
        }

        /// <summary>Percent-encodes every character but letters, digits, _-!.~'()* and those in allow.</summary>
        public static string Encode(string s, string allow)
        {
            if (s == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "_-!.~'()*".IndexOf(c) >= 0 || (allow != null && allow.IndexOf(c) >= 0))
                {
                    sb.Append(c);
                }
                else
                {
                    foreach (byte b in Encoding.UTF8.GetBytes(c.ToString()))
                    {
                        sb.Append('%').Append(b.ToString("X2"));
                    }
                }
            }
            return sb.ToString();
        }

        public static string Decode(string s)
        {
            // Malformed escapes such as %zz are left as they are here, while Android's Uri.decode
            // puts U+FFFD in their place.
            return s == null ? null : System.Uri.UnescapeDataString(s);
        }

        public override string ToString()
        {
            return text;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other.text == text;
        }

        public override int GetHashCode()
        {
            return text.GetHashCode();
        }
    }
}
