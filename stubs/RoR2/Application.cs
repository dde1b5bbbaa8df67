// Stand-in for the game's application, run and stage objects: the load and fixed-step events, a run on a difficulty
// that ends with a game ending (reported to RunReport listeners), the stage start, and the pause and fade state.
using System;
using UnityEngine;

namespace RoR2
{
    public class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance { get; private set; }

        public static Action onLoad;

        public static event Action onFixedUpdate;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private void FixedUpdate()
        {
            onFixedUpdate?.Invoke();
        }

        // Local users follow their master's body the way the game's control chain does, once a frame.
        private void Update()
        {
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                user.RefreshBody();
            }
        }
    }

    public class RuleBook
    {
        private readonly DifficultyIndex difficulty;

        public RuleBook(DifficultyIndex difficulty)
        {
            this.difficulty = difficulty;
        }

        public DifficultyIndex FindDifficulty() => difficulty;
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
        public RuleBook ruleBook;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunDestroyGlobal;

        public static event Action<Run, RunReport> onClientGameOverGlobal;

        public RuleBook ruleBook { get; internal set; } = new RuleBook(DifficultyIndex.Normal);

        public GameEndingDef gameOverEnding { get; private set; }

        public bool isGameOverServer => gameOverEnding;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
            onRunDestroyGlobal?.Invoke(this);
        }

        public void BeginGameOver(GameEndingDef gameEndingDef)
        {
            if (isGameOverServer)
            {
                return;
            }
            gameOverEnding = gameEndingDef;
            onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = gameEndingDef, ruleBook = ruleBook });
        }
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        public static event Action<Stage> onServerStageBegin;

        private void Awake()
        {
            instance = this;
        }

        internal void Begin()
        {
            onServerStageBegin?.Invoke(this);
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }

    public static class PauseManager
    {
        // The host draws no pause screen.
        public static bool PauseScreenIsOpen() => false;
    }

    // The host draws no screen, so nothing fades: the count stays 0 unless a host raises it.
    public class FadeToBlackManager : MonoBehaviour
    {
        public static int fadeCount;
    }
}
