// Stand-in for the game's CharacterMaster (spawns its body prefab with its team; goes 1 s after its body dies when
// destroyOnBodyDeath, so a player's master should have it off), MinionOwnership, MasterSummon and Inventory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instances.AsReadOnly();

        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool destroyOnBodyDeath = true;
        public bool isBoss;

        private CharacterBody body;

        public Inventory inventory
        {
            get
            {
                Inventory held = GetComponent<Inventory>();
                return held ? held : gameObject.AddComponent<Inventory>();
            }
        }

        public MinionOwnership minionOwnership
        {
            get
            {
                MinionOwnership held = GetComponent<MinionOwnership>();
                return held ? held : gameObject.AddComponent<MinionOwnership>();
            }
        }

        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        public CharacterBody GetBody() => body;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab)
            {
                return null;
            }
            GameObject spawned = Instantiate(bodyPrefab, position, rotation);
            body = spawned.GetComponent<CharacterBody>();
            TeamComponent team = spawned.GetComponent<TeamComponent>();
            if (!team)
            {
                team = spawned.AddComponent<TeamComponent>();
            }
            team.teamIndex = teamIndex;
            if (body)
            {
                body.master = this;
            }
            CharacterDirection direction = spawned.GetComponent<CharacterDirection>();
            if (direction)
            {
                direction.forward = rotation * Vector3.forward;
            }
            return body;
        }

        internal void OnBodyDeath(CharacterBody deadBody)
        {
            if (destroyOnBodyDeath)
            {
                Destroy(gameObject, 1f);
            }
        }
    }

    public class MinionOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster { get; private set; }

        public void SetOwner(CharacterMaster newOwnerMaster)
        {
            ownerMaster = newOwnerMaster;
        }
    }

    // Makes a master from the prefab on the summoner's team, owned by the summoner's master, with a copy of the
    // allowed items, and spawns its body.
    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public GameObject summonerBodyObject;
        /// <summary>
        /// This stub never reads this flag, so a summon is always made. The game's MasterSummon
        /// refuses the summon when the team is at its member limit, unless this flag is set.
        /// </summary>
        public bool ignoreTeamMemberLimit;
        public Inventory inventoryToCopy;
        public Func<ItemIndex, bool> inventoryItemCopyFilter;

        public CharacterMaster Perform()
        {
            if (!masterPrefab)
            {
                return null;
            }
            CharacterBody summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            CharacterMaster master = UnityEngine.Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            if (!master)
            {
                return null;
            }
            if (summonerBodyObject)
            {
                master.teamIndex = TeamComponent.GetObjectTeam(summonerBodyObject);
            }
            if (summoner && summoner.master)
            {
                master.minionOwnership.SetOwner(summoner.master);
            }
            if (inventoryToCopy)
            {
                master.inventory.CopyItemsFrom(inventoryToCopy, inventoryItemCopyFilter ?? Inventory.defaultItemCopyFilterDelegate);
            }
            // The summon stands on the position: its capsule's foot goes there, as for any spawn.
            CapsuleCollider capsule = master.bodyPrefab ? master.bodyPrefab.GetComponent<CapsuleCollider>() : null;
            Vector3 center = capsule ? position + Vector3.up * (capsule.height * 0.5f * master.bodyPrefab.transform.localScale.y - capsule.center.y) : position;
            CharacterBody spawned = master.SpawnBody(center, rotation);
            if (spawned && summoner)
            {
                // A summon fights at its summoner's level.
                spawned.level = summoner.level;
                spawned.RecalculateStats();
            }
            return master;
        }
    }

    public class Inventory : MonoBehaviour
    {
        public static readonly Func<ItemIndex, bool> defaultItemCopyFilterDelegate = item => item != ItemIndex.None;

        // A list by item index, so an instantiated copy gets its own (the engine copies lists).
        private List<int> stacks = new List<int>();

        public int GetItemCount(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < stacks.Count ? stacks[(int)itemIndex] : 0;

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            if (itemIndex < 0 || count <= 0)
            {
                return;
            }
            while (stacks.Count <= (int)itemIndex)
            {
                stacks.Add(0);
            }
            stacks[(int)itemIndex] += count;
        }

        public void CopyItemsFrom(Inventory other, Func<ItemIndex, bool> filter)
        {
            for (int i = 0; i < other.stacks.Count; i++)
            {
                if (other.stacks[i] > 0 && filter((ItemIndex)i))
                {
                    GiveItem((ItemIndex)i, other.stacks[i] - GetItemCount((ItemIndex)i));
                }
            }
        }
    }
}
