namespace Oblatix.CyveTor.Shared;

/// <summary>
/// What was asked for does not exist (HTTP 404).
/// </summary>
public class NotFoundException(string? message = null) : Exception(message);
