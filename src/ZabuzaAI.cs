/*
 * Builds an AI master prefab for the given body and gives it skill drivers in a fixed order,
 * ending with a fallback chase driver. In RoR2, BaseAI checks its AISkillDriver components in the
 * order they were added and uses the first one whose conditions pass. The order of calls in Init
 * therefore sets the priority: special, utility, secondary, primary, then chase. AddDriver applies
 * the settings that all skill drivers share. Init then overrides the button press type on the
 * drivers it keeps.
 */
using UnityEngine;
using RoR2;
using RoR2.CharacterAI;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza
{
    public static class ZabuzaAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);
            BaseAI ai = master.GetComponent<BaseAI>();

            // A short damp time and a 360 maximum speed let the aim turn quickly toward the
            // target.
            ai.aimVectorDampTime = 0.1f;
            ai.aimVectorMaxSpeed = 360f;

            // Because it is added first, decapitation is tried before every other driver whenever
            // the enemy is within 14 units and in line of sight.
            AISkillDriver decapitation = AddDriver(master, "Use Special Decapitation", SkillSlot.Special,
                0f, 14f, true);
            // This overrides the Hold default set in AddDriver, so it must come after that call.
            decapitation.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            // Kirigakure needs no line of sight and only applies within 8 units.
            AISkillDriver kirigakure = AddDriver(master, "Use Utility Kirigakure", SkillSlot.Utility,
                0f, 8f, false);
            kirigakure.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            // The 6 to 28 range leaves point-blank targets to the primary driver.
            AISkillDriver suiryudan = AddDriver(master, "Use Secondary Suiryudan", SkillSlot.Secondary,
                6f, 28f, true);
            suiryudan.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            // Passing requireSkillReady false lets the primary be chosen even while its skill is
            // not ready. It keeps the Hold press type.
            AddDriver(master, "Use Primary Kenjutsu", SkillSlot.Primary,
                0f, 5f, true, false);
            // Chase is added last and has no skill and unlimited range, so it takes over whenever
            // every skill driver is rejected.
            AddChase(master);
        }

        private static AISkillDriver AddDriver(GameObject master, string name, SkillSlot slot,
            float minDistance, float maxDistance, bool requireLineOfSight, bool requireSkillReady = true)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();

            driver.customName = name;
            driver.skillSlot = slot;
            driver.requireSkillReady = requireSkillReady;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.selectionRequiresTargetLoS = requireLineOfSight;
            driver.selectionRequiresOnGround = false;
            driver.selectionRequiresAimTarget = false;
            // -1 places no limit on how many times the driver can be selected.
            driver.maxTimesSelected = -1;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.activationRequiresTargetLoS = requireLineOfSight;
            driver.activationRequiresAimTargetLoS = false;
            // The primary fires without aim confirmation, while every other slot waits for it.
            driver.activationRequiresAimConfirmation = slot != SkillSlot.Primary;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.moveInputScale = 1f;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            return driver;
        }

        private static void AddChase(GameObject master)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();

            driver.customName = "Chase";
            driver.skillSlot = SkillSlot.None;
            driver.requireSkillReady = false;
            driver.minDistance = 0f;
            driver.maxDistance = float.PositiveInfinity;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.activationRequiresTargetLoS = false;
            driver.activationRequiresAimTargetLoS = false;
            driver.activationRequiresAimConfirmation = false;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.moveInputScale = 1f;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
