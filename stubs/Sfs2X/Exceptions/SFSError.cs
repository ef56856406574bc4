// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Exceptions): the library's exception types.
using System;
using System.Collections.Generic;

namespace Sfs2X.Exceptions
{
    public class SFSError : Exception
    {
        public SFSError(string message) : base(message)
        {
        }
    }

    public class SFSCodecError : Exception
    {
        public SFSCodecError(string message) : base(message)
        {
        }
    }

    /// <summary>Thrown by a request's Validate when its parameters are wrong; SmartFox.Send logs it instead of sending.</summary>
    public class SFSValidationError : Exception
    {
        private readonly List<string> m_errors;

        public SFSValidationError(string message, ICollection<string> errors) : base(message)
        {
            m_errors = errors == null ? new List<string>() : new List<string>(errors);
        }

        public List<string> Errors => m_errors;
    }
}
