/*
 * Orders for activities with times; Chronological is the one defined here.
 */
namespace Oblatix.CyveTor.Shared.Helpers.ActivityWithTime;

public enum ActivityWithTimeOrder
{
    Chronological
}
