using Oblatix.CyveTor.Server.Security;

namespace Oblatix.CyveTor.Server.Teams;

/// <summary>
/// A team member with the operations it may run on the team's other members.
/// </summary>
public record TeamMember(int UserId, Operation[] Operations);
