// Stand-in for the game's achievements and unlocks: [RegisterAchievement] classes found in the loaded assemblies,
// installed for the local user, tracking the user's current body, and Grant() recording the achievement and
// unlocking its reward in the user's profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        // No lunar coins and no server-side tracking here: only the achievement, its reward and its prerequisite count.
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier,
            uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
        }

        public readonly string identifier;
        public readonly string unlockableRewardIdentifier;
        public readonly string prerequisiteAchievementIdentifier;
    }

    public class AchievementDef
    {
        public string identifier;
        public string unlockableRewardIdentifier;
        public string prerequisiteAchievementIdentifier;
        public Type type;

        public string nameToken => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME";
    }

    public static class AchievementManager
    {
        private static readonly List<AchievementDef> defs = new List<AchievementDef>();

        public static int achievementCount => defs.Count;

        public static AchievementDef GetAchievementDef(string identifier) => defs.FirstOrDefault(def => def.identifier == identifier);

        public static IEnumerable<AchievementDef> allAchievementDefs => defs;

        internal static void CollectAchievementDefs()
        {
            defs.Clear();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in TypesOf(assembly))
                {
                    RegisterAchievementAttribute attribute = type.GetCustomAttribute<RegisterAchievementAttribute>();
                    if (attribute == null || type.IsAbstract || !typeof(BaseAchievement).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    if (GetAchievementDef(attribute.identifier) != null)
                    {
                        Console.WriteLine("[Warning:      RoR2] Achievement " + attribute.identifier + " is registered twice; " + type.FullName + " is skipped");
                        continue;
                    }
                    defs.Add(new AchievementDef
                    {
                        identifier = attribute.identifier,
                        unlockableRewardIdentifier = attribute.unlockableRewardIdentifier,
                        prerequisiteAchievementIdentifier = attribute.prerequisiteAchievementIdentifier,
                        type = type
                    });
                }
            }
        }

        // An assembly whose references are missing still yields the types that did load.
        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }
    }

    // What a user has earned, kept for the life of the process.
    public class UserProfile
    {
        private readonly HashSet<string> achievements = new HashSet<string>();
        private readonly HashSet<string> unlockables = new HashSet<string>();

        public bool HasAchievement(string achievementName) => achievements.Contains(achievementName);

        public bool HasUnlockable(UnlockableDef unlockableDef) => unlockableDef && unlockables.Contains(unlockableDef.cachedName);

        public bool HasUnlockable(string unlockableName) => unlockables.Contains(unlockableName);

        public void AddAchievement(string achievementName) => achievements.Add(achievementName);

        public void GrantUnlockable(UnlockableDef unlockableDef)
        {
            if (unlockableDef && unlockables.Add(unlockableDef.cachedName))
            {
                GameHost.Note("unlocked " + unlockableDef.cachedName + " (" + Language.GetString(unlockableDef.nameToken) + ")");
            }
        }
    }

    // The achievements one local user can still earn: those not yet earned whose prerequisite is met.
    public class UserAchievementManager
    {
        private readonly List<BaseAchievement> installed = new List<BaseAchievement>();

        internal UserAchievementManager(LocalUser localUser)
        {
            this.localUser = localUser;
        }

        public LocalUser localUser { get; }

        internal void InstallAll()
        {
            foreach (AchievementDef def in AchievementManager.allAchievementDefs)
            {
                bool earned = localUser.userProfile.HasAchievement(def.identifier);
                bool ready = def.prerequisiteAchievementIdentifier == null || localUser.userProfile.HasAchievement(def.prerequisiteAchievementIdentifier);
                if (earned || !ready || installed.Any(a => a.achievementDef == def))
                {
                    continue;
                }
                BaseAchievement achievement = (BaseAchievement)Activator.CreateInstance(def.type);
                achievement.owner = this;
                achievement.achievementDef = def;
                installed.Add(achievement);
                achievement.OnInstall();
            }
        }

        internal void UninstallAll()
        {
            foreach (BaseAchievement achievement in installed.ToArray())
            {
                Uninstall(achievement);
            }
        }

        internal void Grant(BaseAchievement achievement)
        {
            AchievementDef def = achievement.achievementDef;
            if (!installed.Contains(achievement))
            {
                return;
            }
            Uninstall(achievement);
            localUser.userProfile.AddAchievement(def.identifier);
            GameHost.Note("achievement " + def.identifier + " (" + Language.GetString(def.nameToken) + ")");
            UnlockableDef reward = UnlockableCatalog.GetUnlockableDef(def.unlockableRewardIdentifier);
            if (reward)
            {
                localUser.userProfile.GrantUnlockable(reward);
            }
            // Earning one may open achievements that named it as their prerequisite.
            InstallAll();
        }

        private void Uninstall(BaseAchievement achievement)
        {
            installed.Remove(achievement);
            achievement.OnUninstall();
        }
    }
}

namespace RoR2.Achievements
{
    /// <summary>
    /// There is no ProgressForAchievement here, unlike RoR2's BaseAchievement.
    /// </summary>
    public abstract class BaseAchievement
    {
        public UserAchievementManager owner;
        public AchievementDef achievementDef;
        public BodyIndex requiredBodyIndex = BodyIndex.None;

        public LocalUser localUser => owner.localUser;

        public bool meetsBodyRequirement { get; private set; }

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            if (requiredBodyIndex != BodyIndex.None)
            {
                localUser.onBodyChanged += HandleBodyChanged;
                HandleBodyChanged();
            }
        }

        public virtual void OnUninstall()
        {
            if (requiredBodyIndex != BodyIndex.None)
            {
                localUser.onBodyChanged -= HandleBodyChanged;
                SetBodyRequirement(false);
            }
        }

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        public virtual void OnBodyRequirementMet()
        {
        }

        public virtual void OnBodyRequirementBroken()
        {
        }

        public void Grant() => owner.Grant(this);

        private void HandleBodyChanged()
        {
            CharacterBody body = localUser.cachedBody;
            SetBodyRequirement(body && body.bodyIndex == requiredBodyIndex);
        }

        private void SetBodyRequirement(bool met)
        {
            if (met == meetsBodyRequirement)
            {
                return;
            }
            meetsBodyRequirement = met;
            if (met)
            {
                OnBodyRequirementMet();
            }
            else
            {
                OnBodyRequirementBroken();
            }
        }
    }
}
