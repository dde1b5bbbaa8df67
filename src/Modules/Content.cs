/*
 * Collects everything the mod creates during start-up and hands it to the game as one content
 * pack. The static Add and CreateAndAdd helpers append to module-level lists.
 * ContentPacks.Initialize subscribes the provider to the content manager's collection event. When
 * the game loads content, LoadStaticContentAsync copies each list into the pack, and
 * GenerateContentPackAsync copies that pack to the game's output. Anything must therefore be added
 * before loading starts. The Create helpers also return the new def, so callers can keep it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // Everything the mod makes is collected here while it starts, and handed to the game in one
    // content pack when the game asks its providers; the catalogs only exist after that.
    public static class Content
    {
        /// <summary>
        /// Each list is turned into an array only in LoadStaticContentAsync, so entries added after
        /// that never reach the game; duplicates are not filtered and are passed on as they are.
        /// </summary>
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();
        internal static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        public static void AddCharacterBodyPrefab(GameObject prefab)
        {
            bodyPrefabs.Add(prefab);
        }

        public static void AddMasterPrefab(GameObject prefab)
        {
            masterPrefabs.Add(prefab);
        }

        public static void AddProjectilePrefab(GameObject prefab)
        {
            projectilePrefabs.Add(prefab);
        }

        public static void AddSurvivorDef(SurvivorDef survivorDef)
        {
            survivorDefs.Add(survivorDef);
        }

        public static void AddSkillFamily(SkillFamily skillFamily)
        {
            skillFamilies.Add(skillFamily);
        }

        public static void AddSkillDef(SkillDef skillDef)
        {
            skillDefs.Add(skillDef);
        }

        public static void AddEntityState(Type entityState)
        {
            entityStates.Add(entityState);
        }

        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            // Buff defs are ScriptableObjects, so they are built with CreateInstance rather than
            // new; the name set here is what the example host prints in its buff list.
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            buffDefs.Add(buffDef);
            return buffDef;
        }

        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            // The EffectDef only wraps the prefab; it is queued for the pack like the other defs.
            EffectDef effectDef = new EffectDef(effectPrefab);
            effectDefs.Add(effectDef);
            return effectDef;
        }

        public static UnlockableDef CreateAndAddUnlockableDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            // cachedName is the identifier the unlockable is known by; the example host prints it
            // when a skin is still locked.
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            unlockableDefs.Add(unlockableDef);
            return unlockableDef;
        }

        public static NetworkSounds CreateAndAddNetworkSounds(string eventName)
        {
            // Created as the NetworkSounds subclass, so the caller gets the derived type while the
            // list holds it as a NetworkSoundEventDef.
            NetworkSounds sound = ScriptableObject.CreateInstance<NetworkSounds>();
            sound.eventName = eventName;
            networkSoundEventDefs.Add(sound);
            return sound;
        }
    }

    // A sound event the server can play on every client by index; the index is filled in by the
    // game's catalog once the content pack is loaded.
    public class NetworkSounds : NetworkSoundEventDef
    {
    }

    // Hands the collected content to the game. Plug-ins must register before the game collects
    // its providers, so the plug-in calls Initialize from Awake.
    internal class ContentPacks : IContentPackProvider
    {
        /// <summary>
        /// One pack per provider, filled once in LoadStaticContentAsync and copied out afterwards.
        /// </summary>
        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => ZabuzaPlugin.MODUID;

        public void Initialize()
        {
            // Registers a delegate rather than the pack itself; each time the manager collects
            // providers, it calls the delegate, which adds this instance.
            ContentManager.collectContentPackProviders += add => add(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // All content already sits in memory, so loading is a straight copy of every list and
            // progress jumps to 1 in a single step.
            contentPack.identifier = identifier;
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(Content.networkSoundEventDefs.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // The game receives a copy of the pack, so the pack kept here remains this provider's
            // own.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            // Nothing is left to do after loading, so finalizing only reports completion.
            args.ReportProgress(1f);
            yield break;
        }
    }
}
