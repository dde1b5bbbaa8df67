/*
 * Builds a body prefab's skill slots. First the template's GenericSkills are removed. Then each
 * slot gets a new GenericSkill with an empty SkillFamily of its own, wired into the SkillLocator
 * for the four standard slots. SkillDefs built from a SkillDefInfo are appended to a family as
 * variants. Every family and def created here is registered with Content, so all of it must happen
 * before content loading. The AddPrimarySkills-style helpers require the matching slot to have
 * been created first.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // Builds the body's skill slots: each slot is a GenericSkill with a family of its own, so the
    // loadout can offer variants per slot.
    public static class Skills
    {
        // The cloned body comes with the template's skills; they are removed so only the
        // survivor's own remain.
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
            {
                // DestroyImmediate, with asset destruction allowed, removes the components from
                // the prefab at once, so components added afterwards are the only GenericSkills
                // left.
                UnityEngine.Object.DestroyImmediate(skill, true);
            }
        }

        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot)
        {
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            // The slot's enum name becomes the skill name, for example "Primary", and the slot
            // stays visible in character select.
            GenericSkill skill = CreateGenericSkillWithSkillFamily(bodyPrefab, skillSlot.ToString(), false);
            // Wiring the locator is what lets AddPrimarySkills and the others find the family; any
            // slot value outside these four leaves the locator unchanged.
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    skillLocator.primary = skill;
                    break;
                case SkillSlot.Secondary:
                    skillLocator.secondary = skill;
                    break;
                case SkillSlot.Utility:
                    skillLocator.utility = skill;
                    break;
                case SkillSlot.Special:
                    skillLocator.special = skill;
                    break;
            }
            return skill;
        }

        // A skill outside the four slots: found by its name, and when hidden it stays out of the
        // loadout screen, since nothing there can be chosen for it.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string skillName, bool hidden)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = skillName;
            skill.hideInCharacterSelect = hidden;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // For a skill named "Primary", the family is named the prefab's name followed by
            // "PrimaryFamily".
            family.name = bodyPrefab.name + skillName + "Family";
            family.variants = new SkillFamily.Variant[0];
            // The family starts with no variants, so until AddSkillsToFamily runs, the slot offers
            // nothing to choose.
            skill._skillFamily = family;
            Content.AddSkillFamily(family);
            return skill;
        }

        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // The array grows by one for each def, keeping the order given, so the first def
                // passed ends up at index 0.
                Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
                {
                    skillDef = skillDef
                };
            }
        }

        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            // Reads the family through the locator, so CreateGenericSkillWithSkillFamily must
            // already have run for this slot; otherwise primary is unset.
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            // The type parameter lets a caller build a SkillDef subclass with the same settings
            // copied over.
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.skillName = skillDefInfo.skillName;
            // The same string serves as the skill's name and as the asset's name.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            // Every def made here is queued for the content pack, including those that are never
            // added to a family.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    // The settings of one skill def; the defaults are a primary's: one stock, none of it needed
    // or spent, restocked whole, interruptible by anything.
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        /// <summary>
        /// Any lets every other state interrupt the skill.
        /// </summary>
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        /// <summary>
        /// Together with rechargeStock 1 and requiredStock and stockToConsume both 0, a skill has
        /// one charge and never needs or spends it.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock;
        public int stockToConsume;
        public bool fullRestockOnAssign = true;

        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation;

        /// <summary>
        /// Leaves every field at its default, so a caller sets only what differs.
        /// </summary>
        public SkillDefInfo()
        {
        }

        // A primary: no cooldown and no stock spent, held down to keep attacking. An agile one
        // can be used while sprinting without stopping the sprint.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // A non-agile primary stops sprinting as soon as it is used; an agile one does not.
            cancelSprintingOnActivation = !agile;
        }
    }
}
