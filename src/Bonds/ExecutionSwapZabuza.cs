/*
 * Runs Zabuza's part of a timed combo. At the clones time he raises one water clone per execution
 * spot plus one behind the target. On each execution time he swaps his body onto the next clone's
 * spot, leaving that clone standing where he was; it bursts burstAfter seconds later, and a cut
 * lands cutAfter seconds after the swap. FixedUpdate drives everything by comparing fixedAge with
 * times from combo and KizunaCombos, and the counters and the bursting queue carry the progress.
 * At last he leaps in short of the target while the behind clone is moved and queued to burst, and
 * at hit the final blow lands.
 */
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;
using KizunaMod;
using RoR2;
using UnityEngine;
using System.Collections.Generic;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
    /// <summary>Zabuza: water clones stand at each spot around the target. He swaps into them one by one, each blank bursting where he stood and a cut following each swap, then leaps in for the last blow.</summary>
    public class ExecutionSwapZabuza : ZabuzaKizunaPart
    {
        /// <summary>
        /// Example: a swap at 1.0 s has its cut on the first tick at or after 1.14 s.
        /// </summary>
        const float cutAfter = 0.14f;     // let the blank land before the line does
        /// <summary>
        /// A blank queued at fixedAge 2.0 bursts on the first tick at or after 2.3.
        /// </summary>
        const float burstAfter = 0.30f;   // leaves time for their hit to register before the blank goes

        /// <summary>
        /// Passed to LeapTo in Last as the arc height.
        /// </summary>
        float leapHeight = 3f;              // the hop over Sasuke
        /// <summary>
        /// Distance from the target, along the level line back toward where he stands, at which
        /// Last lands him.
        /// </summary>
        float landShort = 1.3f;             // and the foot he lands at, clear of him
        /// <summary>
        /// The extra clone raised behind the target; Last moves it, queues it to burst and nulls
        /// this so that happens only once.
        /// </summary>
        GameObject behind;

        /// <summary>
        /// swapped and cut each index the next execution step still due, so every step swaps and
        /// cuts exactly once even when one tick covers several times.
        /// </summary>
        int swapped;
        int cut;
        /// <summary>
        /// True from Last until Hit or until KeepLeaping reports the leap done; while set,
        /// FixedUpdate advances the leap instead of calling Hold.
        /// </summary>
        bool leaping;

        // the blank stays where his copy was raised, the body is the one that moves — so each
        // new spot is reached by swapping body and blank (the blank bursts where the body was),
        // and the cut goes through after that.
        List<GameObject> clones = new List<GameObject>();
        /// <summary>
        /// Blanks waiting to burst, each paired with the fixedAge at which it goes.
        /// </summary>
        List<(GameObject blank, float from)> bursting = new List<(GameObject, float)>();
        /// <summary>
        /// Swap k plays sweeps[k % 3], so the three slash clips cycle in order.
        /// </summary>
        static readonly string[] sweeps = { "Slash1", "Slash2", "Slash3" };

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            Arrive(Frame(combo["zabuzaSide"], -combo["standDistance"], 0f));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("clones")) RaiseClones();

            var count = KizunaCombos.ExecutionCount(combo);

            while (swapped < count && fixedAge >= KizunaCombos.ExecutionTime(combo, swapped)) Swap(swapped++);
            while (cut < count && fixedAge >= KizunaCombos.ExecutionTime(combo, cut) + cutAfter) Fall(cut++);

            // Walks backwards so RemoveAt never shifts an entry that has not yet been checked.
            for (var b = bursting.Count - 1; b >= 0; b--)
            {
                if (fixedAge < bursting[b].from) continue;
                BurstClone(bursting[b].blank);
                bursting.RemoveAt(b);
            }

            if (Passed("last")) Last();
            if (Passed("hit")) Hit();

            // KeepLeaping's result is stored back, so leaping clears itself when the leap ends and
            // Hold takes over on the next tick.
            if (leaping) leaping = KeepLeaping();
            else Hold();
        }

        void RaiseClones()
        {
            PlayAnimation("Gesture, Override", "MistSeal", "ThrowBomb.playbackRate", 0.6f, 0f);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Mist, 1f, true);
            Util.PlaySound(ZabuzaSounds.splash, gameObject);

            var count = KizunaCombos.ExecutionCount(combo);

            // Clone k stands at ExecutionSpot k, the same spot Swap(k) later moves him to, so the
            // list index and the execution index must stay in step.
            for (var k = 0; k < count; k++)
                clones.Add(RaiseClone(KizunaCombos.ExecutionSpot(combo, target, forward, k)));
            behind = RaiseClone(KizunaCombos.ExecutionBehind(combo, target, forward));
        }

        GameObject RaiseClone(Vector3 feet)
        {
            Splash(feet + Vector3.up * 0.5f, 1.6f);
            // The clone is turned toward the target on the level.
            return WaterClone(feet, Quaternion.LookRotation(Kizuna.Level(target - feet, forward)));
        }

        void Swap(int k)
        {
            // If a swap comes before the clones were raised, or there are more steps than clones,
            // the blank is null and only the body moves.
            var blank = k < clones.Count ? clones[k] : null;

            // the blank goes to where the body was and bursts there a beat later
            var was = characterBody.footPosition;

            if (blank)
            {
                // The blank takes his current facing, or forward when there is no
                // characterDirection.
                blank.transform.SetPositionAndRotation(was, Quaternion.LookRotation(Kizuna.Level(characterDirection ? characterDirection.forward : forward, forward)));
                bursting.Add((blank, fixedAge + burstAfter));
            }

            // Appear returns where he actually arrived, and that point, not the requested spot, is
            // used for the facing.
            var arrived = Appear(KizunaCombos.ExecutionSpot(combo, target, forward, k));
            Face(target - arrived);

            PlayCrossfade("FullBody, Override", sweeps[k % sweeps.Length], "Roll.playbackRate", 0.59f, 0.02f);

            Util.PlaySound(ZabuzaSounds.swing, gameObject);
            SwordTrail.Emit(gameObject, 0.24f);
        }

        void Fall(int k)
        {
            // The spot is recomputed from k rather than read from his body, because by cut time he
            // may already have swapped on.
            var was = KizunaCombos.ExecutionSpot(combo, target, forward, k);
            var lunge = Kizuna.Level(target - was, forward);

            // Cross(up, lunge) is level and sideways to the lunge; the added down component tilts
            // the slash line.
            Slash(target + Vector3.up * 1.1f, Vector3.Cross(Vector3.up, lunge) + Vector3.down * 0.6f, 2.6f);
            if (ZabuzaAssets.cutEffect) EffectManager.SpawnEffect(ZabuzaAssets.cutEffect, new EffectData { origin = target + Vector3.up, rotation = Quaternion.LookRotation(lunge) }, false);

            Util.PlaySound(ZabuzaSounds.cut, gameObject);
            // The cut is centred 70% of the way from the spot to the target, one unit up.
            Cut(Vector3.Lerp(was, target, 0.7f) + Vector3.up, combo["cutRadius"], combo["cutDamage"], true, 0.8f, false);
        }

        void Last()
        {
            if (behind)
            {
                // The behind clone is set on the ground at Sasuke's stand spot.
                var feet = Kizuna.Ground(Frame(combo["sasukeSide"], -combo["standDistance"], 0f), 3f, 8f);

                behind.transform.SetPositionAndRotation(feet, Quaternion.LookRotation(forward));
                // Bursts 0.1 s later than a swapped blank does.
                bursting.Add((behind, fixedAge + burstAfter + 0.1f));
                behind = null;
            }

            StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation, 1f, true);

            var away = characterBody.footPosition - target;
            away.y = 0f;
            // Example: standing 4 m east of the target, he lands 1.3 m east of it; if he is within
            // 0.1 m of it (squared length 0.01 or less), the landing is the target itself.
            var shortOfTarget = target + (away.sqrMagnitude > 0.01f ? away.normalized * landShort : Vector3.zero);
            var landing = Kizuna.Ground(shortOfTarget, 3f, 8f);

            leaping = true;

            // The leap lasts exactly from last to hit, so he lands as Hit fires.
            LeapTo(landing, combo["hit"] - combo["last"], leapHeight, true);
        }

        void Hit()
        {
            leaping = false;
            Hover();

            // The burst is aimed along the line from his feet to the target.
            DecapitationBurst(target, target - characterBody.footPosition, combo.radius * 0.5f);
            Shake(target, 6f, 0.6f);
            LastBlow(Vector3.up * 800f, false);
        }
    }
}
