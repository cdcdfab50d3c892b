/*
 * Handles requests routed to the Post action of the UiRequests controller. It looks up the named
 * request type and runs authentication with the default authorization policy, unless the type's
 * UiRequestAttribute marks it NotAuthenticated. Authentication only fills in the user, and the
 * request continues to the next delegate whatever the outcome.
 */
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Ui;

public class UiRequestAuthenticationMiddleware
{
    private readonly RequestDelegate _next;

    public UiRequestAuthenticationMiddleware(RequestDelegate next) { _next = next; }

    public async Task Invoke(HttpContext context)
    {
        // Route values are read here, so this middleware has to run after routing has matched the
        // request.
        var uiRequestName = GetUiRequestName(context.GetRouteData());
        if (uiRequestName != null)
        {
            await AuthenticateUiRequestAsync(context, uiRequestName);
        }

        await _next(context);
    }

    private static string? GetUiRequestName(RouteData routeData)
    {
        var isUiRequest = routeData.Values["controller"] as string == "UiRequests" && routeData.Values["action"] as string == "Post";
        if (isUiRequest)
        {
            if (routeData.Values["requestName"] is string requestName)
            {
                return requestName;
            }
        }

        return null;
    }

    private static async Task AuthenticateUiRequestAsync(HttpContext context, string requestName)
    {
        var requestTypeCache = context.RequestServices.GetRequiredService<RequestTypeCache>();
        var uiRequestType = requestTypeCache.GetType(requestName);
        // An unknown request name gives a null type and no attribute, so no authentication is
        // attempted.
        var uiRequestAttribute = uiRequestType?.GetCustomAttribute<UiRequestAttribute>(false);

        if (uiRequestAttribute is { Access: not UiRequestAccess.NotAuthenticated })
        {
            var authorizationPolicyProvider = context.RequestServices.GetRequiredService<IAuthorizationPolicyProvider>();
            var authorizationPolicy = await authorizationPolicyProvider.GetDefaultPolicyAsync();

            var policyEvaluator = context.RequestServices.GetRequiredService<IPolicyEvaluator>();

            // The authentication result is not checked, so any decision to allow or deny the
            // request is left to later steps.
            await policyEvaluator.AuthenticateAsync(authorizationPolicy!, context);
        }
    }
}
