/*
 * Reads the sign-in state from the injected middleware. A login counts as valid whenever the
 * middleware reports a non-empty user name.
 */
using Autodesk.C4R.SingleSignOn.Middleware;

namespace Autodesk.C4R.PAC.Core
{
    public interface IPacAuth
    {
        bool IsValidLogin();
        string GetSSOMiddlewareDescription();
    }

    /// <summary>
    /// Checks the sign-in through the single sign-on middleware that Program chose.
    /// </summary>
    public class PacAuth : IPacAuth
    {
        private readonly ISSOMiddleware _ssoMiddleware;

        public PacAuth(ISSOMiddleware ssoMiddleware)
        {
            _ssoMiddleware = ssoMiddleware;
        }

        public bool IsValidLogin() => !string.IsNullOrEmpty(_ssoMiddleware.GetLoggedInUser());

        /// <summary>
        /// Asks the middleware for the user a second time. The result has the form "&lt;user&gt; is
        /// signed in through the &lt;description&gt;.", which is the tail the start test looks for.
        /// </summary>
        public string GetSSOMiddlewareDescription() =>
            $"{_ssoMiddleware.GetLoggedInUser()} is signed in through the {_ssoMiddleware.Description}.";
    }
}
