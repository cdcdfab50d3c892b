namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user's name and e-mail as a directory gives them.
/// </summary>
public record UserDetails(string? Name, string? Email);
