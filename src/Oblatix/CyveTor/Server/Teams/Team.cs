/*
 * A team with an id, a caption and members, changed only through copies made with the with
 * expression.
 */
namespace Oblatix.CyveTor.Server.Teams;

public record Team
{
    [Newtonsoft.Json.JsonConstructor]
    public Team(int id, string caption, TeamMember[] members)
    {
        Id = id;
        Caption = caption;
        Members = members;
    }

    public Team(string caption) : this(0, caption, [])
    {
    }

    public int Id { get; init; }
    public string Caption { get; init; }
    public TeamMember[] Members { get; init; }

    /// <summary>
    /// Returns a copy without the given user's members; an id that is not a member gives a copy
    /// with the same members.
    /// </summary>
    public Team RemoveMember(int userId) => this with { Members = Members.Where(m => m.UserId != userId).ToArray() };
}
