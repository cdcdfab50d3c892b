namespace Oblatix.CyveTor.Shared;

/// <summary>
/// The operation is not valid for what it was asked to act on (HTTP 400).
/// </summary>
public class OperationValidationException(string message) : Exception(message);
