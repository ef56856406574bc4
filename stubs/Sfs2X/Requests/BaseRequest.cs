// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Requests): the request contract; Execute hands a snapshot of the request to the in-process server.
using System.Collections.Generic;
using Sfs2X.Exceptions;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
        /// <summary>Throws SFSValidationError when the request can't be sent (SmartFox.Send logs it as an error).</summary>
        void Validate(SmartFox sfs);

        void Execute(SmartFox sfs);

        bool IsEncrypted { get; set; }
    }

    public abstract class BaseRequest : IRequest
    {
        private bool m_isEncrypted;

        public bool IsEncrypted
        {
            get { return m_isEncrypted; }
            set { m_isEncrypted = value; }
        }

        public virtual void Validate(SmartFox sfs)
        {
        }

        public abstract void Execute(SmartFox sfs);

        protected static void Throw(string requestName, List<string> errors)
        {
            if (errors.Count > 0)
            {
                throw new SFSValidationError(requestName + " request error", errors);
            }
        }

        protected static void RequireLogin(SmartFox sfs, List<string> errors)
        {
            if (sfs.MySelf == null)
            {
                errors.Add("You are not logged in");
            }
        }
    }
}
