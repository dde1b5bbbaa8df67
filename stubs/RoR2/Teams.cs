// Stand-in for the game's teams: TeamIndex, TeamComponent, TeamManager, TeamMask and FriendlyFireManager (friendly
// fire off: a hit lands only across teams).
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Lunar,
        Void,
        Count
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public class TeamManager : MonoBehaviour
    {
        public static bool IsTeamEnemy(TeamIndex teamA, TeamIndex teamB) => teamA != teamB;
    }

    public struct TeamMask
    {
        public byte a;

        public static TeamMask all => new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count)
            {
                a &= (byte)~(1 << (int)teamIndex);
            }
        }
    }

    public static class FriendlyFireManager
    {
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) =>
            victim && TeamManager.IsTeamEnemy(TeamComponent.GetObjectTeam(victim.gameObject), attackerTeamIndex);

        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) =>
            ShouldDirectHitProceed(victim, attackerTeamIndex);
    }
}
