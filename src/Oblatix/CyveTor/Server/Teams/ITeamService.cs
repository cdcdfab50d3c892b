/*
 * A source of every team, each with its members and their operations.
 */
namespace Oblatix.CyveTor.Server.Teams;

public interface ITeamService
{
    Team[] GetTeams();
}
