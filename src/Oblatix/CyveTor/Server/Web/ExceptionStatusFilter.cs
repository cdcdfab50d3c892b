/*
 * An MVC exception filter that maps known exception types to status codes and returns the
 * exception message as the response body.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// Turns the project's exceptions into status codes: not found 404, validation or argument 400,
/// not authorized 403.
/// </summary>
public class ExceptionStatusFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        // ArgumentException also matches its subclasses, such as ArgumentNullException, so they
        // become 400 too.
        int? status = context.Exception switch
        {
            NotFoundException => StatusCodes.Status404NotFound,
            OperationValidationException or ArgumentException => StatusCodes.Status400BadRequest,
            NotAuthorizedException => StatusCodes.Status403Forbidden,
            _ => null
        };
        // Other exceptions get no result here and stay unhandled.
        if (status != null)
        {
            context.Result = new ObjectResult(context.Exception.Message) { StatusCode = status };
        }
    }
}
