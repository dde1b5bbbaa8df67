using RoR2;
using RoR2.Achievements;

namespace ZabuzaMod.Modules.Achievements
{
    // Beat the game (or be obliterated) as a given body on a given difficulty or a harder one.
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        // The difficulty's scaling value: 3 is Monsoon.
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(RequiredCharacterBody);
        }

        public override void OnInstall()
        {
            base.OnInstall();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnUninstall()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnUninstall();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            // obliteration is a win ending too
            if (!meetsBodyRequirement || !runReport.gameEnding || !runReport.gameEnding.isWin)
            {
                return;
            }
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(runReport.ruleBook.FindDifficulty());
            if (difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient)
            {
                Grant();
            }
        }
    }
}
