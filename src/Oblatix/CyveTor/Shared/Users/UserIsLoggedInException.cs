namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The signed-in user may not be changed this way (HTTP 400).
/// </summary>
public class UserIsLoggedInException(string message) : OperationValidationException(message);
