// Stand-in for the game's AI: BaseAI on a master picks the nearest enemy body it can see (not cloaked to it), takes
// the first AISkillDriver whose distance, sight, ground and readiness conditions hold, and drives its body's input
// bank: move toward the target, aim at it, press the driver's skill.
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum AimType
        {
            AtMoveTarget
        }

        public enum ButtonPressType
        {
            Hold,
            TapContinuous
        }

        public enum MovementType
        {
            ChaseMoveTarget
        }

        public enum TargetType
        {
            CurrentEnemy
        }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public bool selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimTargetLoS;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType;
        public float moveInputScale = 1f;
        public AimType aimType;
        public ButtonPressType buttonPressType;

        public int timesSelected { get; internal set; }
    }

    public class BaseAI : MonoBehaviour
    {
        // Serializable so that Instantiate gives every copy its own target instead of sharing the prefab's.
        [System.Serializable]
        public class Target
        {
            public GameObject gameObject { get; internal set; }

            public void Reset()
            {
                gameObject = null;
            }
        }

        private const float targetRefreshInterval = 0.5f;
        private const float aimConfirmDegrees = 10f;
        private const float closeEnough = 1f;
        private const float visionRange = 200f;

        /// <summary>
        /// The stub never reads aimVectorDampTime: it turns the aim toward the target at a constant
        /// aimVectorMaxSpeed degrees per second, while the game's BaseAI also damps the aim over
        /// this time.
        /// </summary>
        public float aimVectorDampTime = 0.2f;
        public float aimVectorMaxSpeed = 180f;

        private float refreshTimer;
        private bool tapDown;
        private AISkillDriver lastDriver;

        public Target currentEnemy { get; } = new Target();
        private void FixedUpdate()
        {
            CharacterMaster master = GetComponent<CharacterMaster>();
            CharacterBody body = master ? master.GetBody() : null;
            InputBankTest bank = body ? body.inputBank : null;
            if (!bank || !body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }
            refreshTimer -= Time.fixedDeltaTime;
            if (refreshTimer <= 0f || !Valid(body, currentEnemy.gameObject))
            {
                refreshTimer = targetRefreshInterval;
                currentEnemy.gameObject = FindEnemy(body);
            }
            CharacterBody enemy = currentEnemy.gameObject ? currentEnemy.gameObject.GetComponent<CharacterBody>() : null;
            AISkillDriver driver = enemy ? Choose(body, enemy) : null;
            if (driver != lastDriver && driver)
            {
                driver.timesSelected++;
            }
            lastDriver = driver;
            Drive(body, bank, enemy, driver);
        }

        private bool Valid(CharacterBody self, GameObject candidate)
        {
            CharacterBody other = candidate ? candidate.GetComponent<CharacterBody>() : null;
            return other && other.healthComponent && other.healthComponent.alive &&
                   TeamManager.IsTeamEnemy(TeamComponent.GetObjectTeam(self.gameObject), TeamComponent.GetObjectTeam(other.gameObject)) &&
                   other.GetVisibilityLevel(self) >= VisibilityLevel.Revealed &&
                   Vector3.Distance(self.corePosition, other.corePosition) <= visionRange;
        }

        private GameObject FindEnemy(CharacterBody self)
        {
            GameObject best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                if (other == self || !Valid(self, other.gameObject))
                {
                    continue;
                }
                float distance = Vector3.Distance(self.corePosition, other.corePosition);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = other.gameObject;
                }
            }
            return best;
        }

        private static bool InSight(CharacterBody self, CharacterBody enemy)
        {
            Vector3 to = enemy.corePosition - self.corePosition;
            float distance = to.magnitude;
            return distance <= 0f || !Physics.Raycast(self.corePosition, to / distance, distance, LayerIndex.world.mask,
                QueryTriggerInteraction.Ignore);
        }

        // Drivers are tried in the order they were added; the first that fits wins.
        private AISkillDriver Choose(CharacterBody self, CharacterBody enemy)
        {
            float distance = Vector3.Distance(self.corePosition, enemy.corePosition);
            SkillLocator skills = self.skillLocator;
            foreach (AISkillDriver driver in GetComponents<AISkillDriver>())
            {
                if (!driver.enabled || distance < driver.minDistance || distance > driver.maxDistance)
                {
                    continue;
                }
                if (driver.maxTimesSelected >= 0 && driver.timesSelected >= driver.maxTimesSelected && driver != lastDriver)
                {
                    continue;
                }
                GenericSkill skill = skills ? skills.GetSkill(driver.skillSlot) : null;
                if (driver.skillSlot != SkillSlot.None && (!skill || driver.requireSkillReady && !skill.IsReady()))
                {
                    continue;
                }
                if (driver.selectionRequiresOnGround && !(self.characterMotor && self.characterMotor.isGrounded))
                {
                    continue;
                }
                if (driver.selectionRequiresTargetLoS && !InSight(self, enemy))
                {
                    continue;
                }
                return driver;
            }
            return null;
        }

        private void Drive(CharacterBody self, InputBankTest bank, CharacterBody enemy, AISkillDriver driver)
        {
            Vector3 move = Vector3.zero;
            bool press = false;
            SkillSlot slot = SkillSlot.None;
            if (driver && enemy)
            {
                Vector3 to = enemy.corePosition - self.corePosition;
                var flat = new Vector3(to.x, 0f, to.z);
                if (flat.magnitude > closeEnough)
                {
                    move = flat.normalized * driver.moveInputScale;
                }
                if (to.sqrMagnitude > 0f)
                {
                    bank.aimDirection = Vector3.RotateTowards(bank.aimDirection, to.normalized,
                        aimVectorMaxSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
                }
                bool aimed = !driver.activationRequiresAimConfirmation || Vector3.Angle(bank.aimDirection, to) <= aimConfirmDegrees;
                bool seen = !driver.activationRequiresTargetLoS || InSight(self, enemy);
                slot = driver.skillSlot;
                if (aimed && seen)
                {
                    switch (driver.buttonPressType)
                    {
                        case AISkillDriver.ButtonPressType.Hold:
                            press = true;
                            break;
                        case AISkillDriver.ButtonPressType.TapContinuous:
                            tapDown = !tapDown;
                            press = tapDown;
                            break;
                    }
                }
            }
            bank.moveVector = move;
            bank.skill1.PushState(press && slot == SkillSlot.Primary);
            bank.skill2.PushState(press && slot == SkillSlot.Secondary);
            bank.skill3.PushState(press && slot == SkillSlot.Utility);
            bank.skill4.PushState(press && slot == SkillSlot.Special);
            bank.jump.PushState(false);
            bank.sprint.PushState(false);
        }
    }
}
