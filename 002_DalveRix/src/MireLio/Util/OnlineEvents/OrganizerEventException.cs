/*
 * Exception that carries only a message supplied by the thrower.
 */
using System;

namespace MireLio.Util.OnlineEvents
{
    public class OrganizerEventException : Exception
    {
        public OrganizerEventException(string message) : base(message) { }
    }
}
