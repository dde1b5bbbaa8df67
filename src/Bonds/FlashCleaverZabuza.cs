/*
 * Plays Zabuza's part of a combo in which his blade is thrown, hangs at a mark, crosses the target
 * on each hop, then tumbles back to a catch point. FixedUpdate fires the timed events: the throw
 * swing, spawning the blade, one cut per hop, the leap up, the catch and the slam. Update only
 * places and spins the thrown blade each rendered frame, using BladeAt to find where it is on the
 * same timeline. upLeap and downLeap pick which leap KeepLeaping is advancing; outside them he is
 * held before the leap and hovers after it.
 */
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;
using KizunaMod;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
    /// <summary>Zabuza: he throws his blade out to the mark and crosses through the target while it hangs there, then leaps up to catch it as it tumbles back and comes down onto them with the last blow.</summary>
    public class FlashCleaverZabuza : ZabuzaKizunaPart
    {
        const float letGo = 0.12f;        // the hand comes off it, a beat after the reach
        const float flatSpin = 1100f;     // deg/s, spinning flat while it flies out and hangs
        const float tumble = 900f;        // and end over end on the way back to the catch
        const float reachUnder = 1.6f;    // he leaps to just under the catch point
        GameObject cleaver;
        /// <summary>
        /// Blade position at the moment of throwing; the outward arc starts here.
        /// </summary>
        Vector3 thrownFrom;
        /// <summary>
        /// Prop length times the model scale, used both to build the cleaver and to offset its
        /// pivot.
        /// </summary>
        float normalLength;
        /// <summary>
        /// Accumulated spin angle in degrees, advanced per frame by flatSpin or tumble.
        /// </summary>
        float spin;
        /// <summary>
        /// Index of the next hop whose cut has not yet landed.
        /// </summary>
        int cut;
        bool upLeap;   // after the throw — up to the catch
        bool downLeap; // after the catch — down to the neck

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            Arrive(Frame(combo["zabuzaSide"], -combo["standDistance"], 0f));

            normalLength = ZabuzaKizunaPart.PropLength() * ZabuzaStaticValues.modelScale;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("throw"))
            {
                PlayCrossfade("FullBody, Override", "Slash1", "Roll.playbackRate", 0.5f, 0.04f);
                Util.PlaySound(ZabuzaSounds.swing, gameObject);
                SwordTrail.Emit(gameObject, 0.17f);
            }

            // Spawns the blade once the hand lets go and only before the catch; the cleaver check
            // stops it from respawning on each tick.
            if (!cleaver && fixedAge >= combo["throw"] + letGo && fixedAge < combo["catch"]) Throw();

            // each crossing lands halfway through its hop
            var count = KizunaCombos.FlashHopCount(combo);

            // Example: hop 0 at 2.0 s with hopTravel 0.4 cuts at 2.2 s.
            while (cut < count && fixedAge >= KizunaCombos.FlashHopTime(combo, cut) + combo["hopTravel"] * 0.5f)
                Cross(cut++);

            if (Passed("leap"))
            {
                upLeap = true;
                Puff(characterBody.corePosition, 1f);
                // Aims below the catch point and 0.6 back along forward, over the span from leap
                // to catch, so he meets the blade as it arrives.
                LeapTo(KizunaCombos.FlashCatchPoint(combo, target) - Vector3.up * reachUnder - forward * 0.6f, combo["catch"] - combo["leap"], 1f, false);
            }
            if (Passed("catch")) Catch();
            if (Passed("slam")) Slam();

            // up to the catch, then down to the neck; held in place before the leap, hovering otherwise
            if (upLeap) upLeap = KeepLeaping();
            else if (downLeap) downLeap = KeepLeaping();
            else if (fixedAge < combo["leap"]) Hold();
            else Hover();

            // Only before the leap does he keep turning toward the target.
            if (fixedAge < combo["leap"]) Face(target - characterBody.footPosition);
        }

        void Throw()
        {
            // His own sword is hidden while the thrown copy is out, and Catch shows it again.
            HideOwnSword(true);
            thrownFrom = OwnBlade();
            cleaver = Cleaver(normalLength, false);

            Util.PlaySound(ZabuzaSounds.swing, gameObject);
        }

        void Cross(int k)
        {
            Vector3 from = default, to = default;
            // FlashHop fills from and to with hop k's endpoints.
            KizunaCombos.FlashHop(combo, target, forward, k, ref from, ref to);

            // The slash is drawn along the hop's own direction.
            Slash(target + Vector3.up * 1.2f, to - from, 2.6f);
            Util.PlaySound(ZabuzaSounds.cut, gameObject);
            Cut(target + Vector3.up, combo["cutRadius"], combo["cutDamage"], false, 0.7f, false);
        }

        void Catch()
        {
            upLeap = false;

            // The thrown copy is removed and his own sword shown again, so only one blade is
            // visible.
            if (cleaver) Object.Destroy(cleaver);
            cleaver = null;
            HideOwnSword(false);

            // caught — down onto the neck
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation, 1f, true);

            downLeap = true;
            // Lands 1.3 m short of the target along forward, over the span from catch to slam.
            LeapTo(Kizuna.Ground(target - forward * 1.3f, 3f, 10f), combo["slam"] - combo["catch"], 0.6f, true);
        }

        void Slam()
        {
            downLeap = false;
            Hover();

            DecapitationBurst(target, forward, combo.radius * 0.5f);
            Shake(target, 6f, 0.6f);
            LastBlow(Vector3.up * 900f, false);
        }

        /// <summary>Where the thrown blade is at a given time: flying out to the mark, hanging there, riding each hop's line, then tumbling from the last hop's end to the catch point.</summary>
        Vector3 BladeAt(float time, out bool tumbling)
        {
            // Phases by time: before marked it flies out, before the first hop it hangs, before
            // toss it rides the hops, and after that it tumbles to the catch.
            tumbling = false;

            var markPoint = KizunaCombos.FlashMarkPoint(combo, target, forward);
            var firstHopTime = KizunaCombos.FlashHopTime(combo, 0);

            if (time < combo["marked"])
            {
                // out of his hand to the mark, arcing up
                var k = Mathf.Clamp01((time - combo["throw"] - letGo) / Mathf.Max(0.05f, combo["marked"] - combo["throw"] - letGo));

                // Example: at k = 0.5 the blade is halfway to the mark and 0.8 up, the peak of the
                // sine arc.
                return Vector3.Lerp(thrownFrom, markPoint, k) + Vector3.up * (0.8f * Mathf.Sin(k * Mathf.PI));
            }

            if (time < firstHopTime)
            {
                // hanging at the mark
                return markPoint + Vector3.up * (0.15f * Mathf.Sin(time * 9f));
            }

            var count = KizunaCombos.FlashHopCount(combo);

            if (time < combo["toss"])
            {
                // riding along the current hop's line
                var k = Mathf.Min(count - 1, Mathf.FloorToInt((time - firstHopTime) / combo["hopGap"]));

                Vector3 a = default, b = default;
                KizunaCombos.FlashHop(combo, target, forward, k, ref a, ref b);
                // Fraction of hop k's travel done, clamped so it rests at the hop's end until the
                // next hop starts.
                var p = Mathf.Clamp01((time - KizunaCombos.FlashHopTime(combo, k)) / combo["hopTravel"]);

                return Vector3.Lerp(a, b, p);
            }

            // tumbling from the last hop's end to the catch point
            Vector3 from = default, end = default;
            KizunaCombos.FlashHop(combo, target, forward, count - 1, ref from, ref end);

            tumbling = true;

            var q = Mathf.Clamp01((time - combo["toss"]) / Mathf.Max(0.05f, combo["catch"] - combo["toss"]));

            // The sine eases out: at q = 0.5 it is about 71% of the way to the catch.
            return Vector3.Lerp(end, KizunaCombos.FlashCatchPoint(combo, target), Mathf.Sin(q * Mathf.PI * 0.5f));
        }

        public override void Update()
        {
            base.Update();
            if (combo == null || !cleaver) return;

            // Uses age per rendered frame rather than fixedAge, so the blade moves smoothly
            // between physics ticks.
            var p = BladeAt(age, out var tumbling);
            spin += (tumbling ? tumble : flatSpin) * Time.deltaTime;

            // Flat spin turns about world up, while tumbling turns end over end about the right
            // axis.
            var q = tumbling
                ? Quaternion.AngleAxis(spin, right) * Quaternion.LookRotation(forward, Vector3.up)
                : Quaternion.AngleAxis(spin, Vector3.up) * Quaternion.LookRotation(forward, Vector3.up);

            // The transform is set 0.55 blade lengths behind p along its facing, so the spin
            // pivots about that point rather than the prop's origin.
            cleaver.transform.SetPositionAndRotation(p - q * (Vector3.forward * (normalLength * 0.55f)), q);
        }
    }
}
