/*
 * Lets the body fire an extra skill, found by its skill name, in two ways: a player uses a
 * configurable key or a D-pad press, and an AI-controlled master fires it on its own once it has
 * an enemy. FixedUpdate keeps looking the skill up until it exists. Each tick it also copies the
 * special's cooldown settings onto the skill, scaled by the mastery recharge factor. Update polls
 * the player's input on the authoritative client. SkillOf and CanCast are static so that the HUD
 * and other code can query any body without holding this component.
 */
using BepInEx.Configuration;
using RoR2;
using RoR2.CharacterAI;
using System.Linq;
using UnityEngine;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public class KijinController : MonoBehaviour
    {
        /// <summary>
        /// Null until assigned elsewhere; when it is null, KeyText falls back to the label X and
        /// KeyPressed only reads the D-pad.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> key;

        public static Sprite icon;

        public static readonly Color color = new Color(0.85f, 0.2f, 0.2f);

        private CharacterBody body;
        private GenericSkill skill;
        private SkillLocator skills;

        /// <summary>
        /// Resolves the skill lazily, because the skill may not exist yet when Awake runs. Returns
        /// null for a null body or for a body without this component.
        /// </summary>
        public static GenericSkill SkillOf(CharacterBody body)
        {
            KijinController ours = body ? body.GetComponent<KijinController>() : null;
            if (ours && !ours.skill)
            {
                ours.Find();
            }
            return ours ? ours.skill : null;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            skills = GetComponent<SkillLocator>();
        }

        private void Find()
        {
            // The first GenericSkill with exactly this skill name wins. The result is null when
            // none exists yet, so callers retry later.
            skill = GetComponents<GenericSkill>().FirstOrDefault(s => s.skillName == "ZabuzaKijin");
        }

        private void Update()
        {
            if (!body || !body.hasEffectiveAuthority || !KeyPressed())
            {
                return;
            }
            if (CanCast(body))
            {
                skill.ExecuteIfReady();
            }
        }

        private void FixedUpdate()
        {
            if (!skill)
            {
                Find();
            }
            if (!skill || !skills || !skills.special)
            {
                return;
            }
            // Divides the special's scale, so a larger RechargeScale result shortens the cooldown:
            // a special scale of 1 and a factor of 2 give 0.5.
            skill.cooldownScale = skills.special.cooldownScale / KijinMastery.RechargeScale(body);
            skill.flatCooldownReduction = skills.special.flatCooldownReduction;

            CharacterMaster master = body ? body.master : null;
            // Automatic casting happens only for masters without a player controller, on the
            // authority, while in combat, and when CanCast passes.
            if (!master || master.playerCharacterMasterController
                || !body.hasEffectiveAuthority || body.outOfCombat || !CanCast(body))
            {
                return;
            }
            RoR2.CharacterAI.BaseAI ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
            if (ai && ai.currentEnemy != null && ai.currentEnemy.gameObject)
            {
                skill.ExecuteIfReady();
            }
        }

        private bool KeyPressed()
        {
            CharacterMaster master = body.master;
            PlayerCharacterMasterController controller
                = master ? master.playerCharacterMasterController : null;
            LocalUser user = controller && controller.networkUser ? controller.networkUser.localUser : null;
            if (user == null)
            {
                return false;
            }
            // Either the configured shortcut or the D-pad input counts as a press.
            if (!((key != null && Config.GetKeyPressed(key.Value)) || Config.DPadPressed(user, true)))
            {
                return false;
            }
            // not while the pause screen is on or chat is open.
            if (user.eventSystem && user.eventSystem.currentSelectedGameObject)
            {
                return false;
            }
            return !PauseManager.PauseScreenIsOpen();
        }

        public static bool CanCast(CharacterBody body)
        {
            GenericSkill mine = SkillOf(body);
            // Being ready is not enough: while the kijin buff is on the body, the skill counts as
            // in use and cannot be cast again.
            return mine && mine.IsReady() && !body.HasBuff(ZabuzaBuffs.kijinBuff);
        }

        public static string KeyText()
        {
            return Config.KeyLabel(key != null ? key.Value.MainKey.ToString() : "X", true);
        }
    }
}
