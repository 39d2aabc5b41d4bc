/*
 * Authorization filter for HTTP Basic authentication. It takes the Authorization header's
 * parameter when the scheme is Basic in any letter case and Base64-decodes it as UTF-8. It splits
 * the result at the first colon into user name and password and checks them with IsAuthorizedUser.
 * On success it sets the thread principal and returns without a response, so the action runs;
 * every other path ends in HandleUnauthorized, which stops the request with 401.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace DirectConfigAPI.Filters
{
    public class BasicAuthentication : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            AuthenticationHeaderValue authValue = actionContext.Request.Headers.Authorization;
            if (authValue != null && string.Equals(authValue.Scheme, "Basic", StringComparison.OrdinalIgnoreCase) && authValue.Parameter != null)
            {
                var authenticationToken = actionContext.Request.Headers.Authorization.Parameter;
                string decodedUTF8Token;
                try
                {
                    // Malformed Base64 raises FormatException. Catching it turns bad input into a
                    // 401 instead of a server error.
                    decodedUTF8Token = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(authenticationToken));
                }
                catch (FormatException)
                {
                    HandleUnauthorized(actionContext);
                    return;
                }

                // Limiting the split to two parts keeps colons inside the password: "user:pa:ss"
                // yields "user" and "pa:ss". A token with no colon yields one part and falls
                // through to 401.
                string[] userNamePassword = decodedUTF8Token.Split(new[] { ':' }, 2);
                if (userNamePassword.Length == 2)
                {
                    string userName = userNamePassword[0];
                    string password = userNamePassword[1];

                    bool boolValidUser = IsAuthorizedUser(userName, password);
                    if (boolValidUser)
                    {
                        // Passing null for roles gives a principal that belongs to no role.
                        var principal = new GenericPrincipal(new GenericIdentity(userName), null);
                        Thread.CurrentPrincipal = principal;
                        return;
                    }
                }
            }
            HandleUnauthorized(actionContext);
        }

        /// <summary>
        /// Case-sensitive comparison of both values against fixed credentials.
        /// </summary>
        public static bool IsAuthorizedUser(string userName, string password)
        {
          // CHECK VALID USER
            return userName == "<user-name>" && password == "<password>";
        }

        private static void HandleUnauthorized(HttpActionContext actionContext)
        {
            // Assigning a response in an authorization filter short-circuits the pipeline, so the
            // action never runs.
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            actionContext.Response.Headers.Add("WWW-Authenticate", "Basic Scheme='Data' location = 'http://localhost:");
        }
    }
}
