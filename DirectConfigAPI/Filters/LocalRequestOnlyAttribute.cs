using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;


namespace DirectConfigAPI.Filters
{
    /// <summary>
    /// Refuses every request that does not originate on this machine, using AuthorizeAttribute's
    /// unauthorized response.
    /// </summary>
    public class LocalRequestOnlyAttribute : AuthorizeAttribute
    {
        protected override bool IsAuthorized(HttpActionContext context)
        {
            //will check whether the request comes from local host
            return context.RequestContext.IsLocal;
        }
    }
}
