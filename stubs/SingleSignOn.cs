// Stand-in for the single sign-on middleware, a sign-in service that no registry serves. It never
// reports a FedRAMP environment, and the signed-in user is the desktop user.
using System;
using Autodesk.Bcg.Diagnostics;

namespace Autodesk.C4R.SingleSignOn.Middleware
{
    /// <summary>
    /// A sign-in middleware as PAC reads it.
    /// </summary>
    public interface ISSOMiddleware
    {
        string Description { get; }
        string GetLoggedInUser();
        bool IsFedRampEnvironment();
    }

    /// <summary>
    /// Signs in the desktop user through the kind of middleware that it is named for.
    /// </summary>
    public class SSOMiddleware : ISSOMiddleware
    {
        public SSOMiddleware(string description)
        {
            Description = description;
        }

        public string Description { get; }
        public string GetLoggedInUser() => Environment.UserName;
        public bool IsFedRampEnvironment() => false;
    }

    /// <summary>
    /// Creates each kind of middleware that Program chooses from.
    /// </summary>
    public static class SSOMiddlewareFactory
    {
        public static SSOMiddleware CreateAdSSOMiddleware(this ILog log) => new SSOMiddleware("AdSSO middleware");
        public static SSOMiddleware CreateIDSDKMiddleware(this ILog log) => new SSOMiddleware("IDSDK middleware");
        public static SSOMiddleware CreateIDSDKAndAdSSOMiddleware(this ILog log) => new SSOMiddleware("IDSDK and AdSSO (DynamicSwitch) middleware");
    }
}
