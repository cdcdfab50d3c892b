/*
 * Exception for a missing user, always with the message "User not found."
 */
namespace Oblatix.CyveTor.Shared.Users;

public class UserNotFoundException() : NotFoundException("User not found.");
