/*
 * MVC filter that gates pages behind a login cookie while a preview mode is on. When the preview
 * app setting is exactly "Y", a request with no login_account cookie, or a blank one, is
 * redirected to the login_url setting. Both settings are read from configuration on every access,
 * so changes take effect without rebuilding the filter.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Filters;
using System.Web.UI;

namespace RalviNix.Models
{
    public class PreviewFilter : ActionFilterAttribute, IAuthorizationFilter
    {
        private string Preview
        {
            get
            {
                return ConfigurationManager.AppSettings["preview"] ?? "";
            }
        }

        private string LoginUrl
        {
            get
            {
                return ConfigurationManager.AppSettings["login_url"] ?? "";
            }
        }

        private string login_user
        {
            get
            {
                // This reads the current request through HttpContext.Current, so it only works
                // while a web request is being handled.
                HttpCookie login_account = HttpContext.Current.Request.Cookies["login_account"];
                if (login_account != null){
                    return login_account.Value ?? "";
                }

                return "";
            }
        }

        public void OnAuthorization(AuthorizationContext filterContext)
        {
            // The comparison is case-sensitive, so "y" or any other value leaves preview mode off.
            if (Preview == "Y" && String.IsNullOrWhiteSpace(login_user))
            {
                // RedirectResult rejects an empty URL, so login_url must be set whenever preview
                // is "Y".
                filterContext.Result = new RedirectResult(LoginUrl);
            }
        }

        public void OnAuthenticationChallenge(AuthenticationChallengeContext filterContext)
        {
            // Only a missing result or a 401 result becomes the login redirect; any other result
            // is left as it is.
            if (filterContext.Result == null || filterContext.Result is HttpUnauthorizedResult)
            {
                filterContext.Result = new RedirectResult(LoginUrl);
            }
        }
    }
}
