/*
 * Immutable pair of display text and target URI, both set once by the constructor.
 */
using System;

namespace Nortaza.Info
{
    public class Link
    {
        public Link(string text, string uri)
        {
            Text = text;
            Uri = uri;
        }
        public string Text { get; }
        public string Uri { get; }
    }
}
