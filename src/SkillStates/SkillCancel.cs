/*
 * Tests whether the owner is pressing a ready skill, and can force the Weapon state machine back
 * to Idle so that a new skill can interrupt a combo.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates
{
    /// <summary>
    /// Whether a skill held or tapped now should go out even while another is winding up.
    /// </summary>
    internal static class SkillCancel
    {
        /// <summary>
        /// Checks the four slots against their own buttons. Each slot needs its button down and its
        /// skill ready.
        /// </summary>
        public static bool Requested(SkillLocator skills, InputBankTest inputs, bool heldCounts)
        {
            return skills && inputs && (
                Wants(skills.primary, inputs.skill1, heldCounts)
                || Wants(skills.secondary, inputs.skill2, heldCounts)
                || Wants(skills.utility, inputs.skill3, heldCounts)
                || Wants(skills.special, inputs.skill4, heldCounts));
        }

        public static void CancelCombo(GameObject body)
        {
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(body, "Weapon");
            if (weapon && !weapon.IsInMainState())
            {
                weapon.SetState(new Idle());
            }
        }

        private static bool Wants(GenericSkill skill, InputBankTest.ButtonState button, bool heldCounts)
        {
            if (!skill || !button.down)
            {
                return false;
            }
            // A press already claimed elsewhere only counts when heldCounts is set and the skill
            // fires on hold rather than needing a fresh press.
            if (button.hasPressBeenClaimed && (skill.mustKeyPress || !heldCounts))
            {
                return false;
            }
            return skill.IsReady();
        }
    }
}
