using System;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // A hit from one of the survivor's bodies freezes the struck body's animation for a moment,
    // so every blow lands with weight, the dragon and the slams as much as the sword, whose own
    // hit pause only holds the swinger.
    public static class HitStop
    {
        private const float stop = 0.08f;

        private static Func<CharacterBody, bool> isMine;

        public static void Init(Func<CharacterBody, bool> mine)
        {
            isMine = mine;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            CharacterBody victim = report.victimBody;
            if (!report.attackerBody || !isMine(report.attackerBody) || !victim || !victim.modelLocator)
            {
                return;
            }
            Transform model = victim.modelLocator.modelTransform;
            Animator animator = model ? model.GetComponent<Animator>() : null;
            if (!animator)
            {
                return;
            }
            Frozen frozen = animator.GetComponent<Frozen>();
            if (!frozen)
            {
                frozen = animator.gameObject.AddComponent<Frozen>();
                frozen.animator = animator;
                frozen.speed = animator.speed;
                animator.speed = 0f;
            }
            // A second hit during the stop restarts it rather than stacking.
            frozen.left = stop;
        }

        private class Frozen : MonoBehaviour
        {
            public Animator animator;
            public float speed;
            public float left;

            private void Update()
            {
                left -= Time.deltaTime;
                if (left <= 0f)
                {
                    Destroy(this);
                }
            }

            private void OnDestroy()
            {
                if (animator)
                {
                    animator.speed = speed;
                }
            }
        }
    }
}
