namespace Oblatix.CyveTor.Shared;

/// <summary>
/// What was asked for does not exist (HTTP 404).
/// </summary>
public class NotFoundException(string? message = null) : Exception(message);

/// <summary>
/// The operation is not valid for what it was asked to act on (HTTP 400).
/// </summary>
public class OperationValidationException(string message) : Exception(message);
