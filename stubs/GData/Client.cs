// Stand-in for the GData .NET client's Google.GData.Client namespace: only the members that the program calls.
using System;

namespace Google.GData.Client
{
    /// <summary>
    /// Any failure of a query: the request, the server's answer or the feed that came back.
    /// </summary>
    public class LoggedException : Exception
    {
        public LoggedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }

    public class AtomUri
    {
        public string Content { get; set; }
    }
}
