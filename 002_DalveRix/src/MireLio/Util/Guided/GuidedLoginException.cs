/*
 * An exception type that carries only a message and adds nothing to Exception.
 */
using System;

namespace MireLio.Util.Guided
{
    public class GuidedLoginException : Exception
    {
        public GuidedLoginException(string message) : base(message)
        {
        }
    }
}
