/*
 * Adds the middleware that authenticates UI request posts before later pipeline steps run.
 */
using Microsoft.AspNetCore.Builder;

namespace Oblatix.CyveTor.Server.Ui;

public static class UiConfigurationExtensions
{
    public static IApplicationBuilder UseUi(this IApplicationBuilder app)
    {
        return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
    }
}
