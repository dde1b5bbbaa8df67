/*
 * Plays Zabuza's Water Dragon into Decapitation as a timed combo part. OnEnter moves him into
 * place and raises the mist over the target. FixedUpdate then launches the dragon, freezes and
 * releases it through DragonFlight's timeScale, fires the impact blast, melts the dragon, and
 * carries him along an arc to the final stunning blast. Dragon timing is derived once in Dragon:
 * dragonSpeed is set so the rise ends just before freeze, and the dive's timeScale is set so the
 * straight line takes diveTime. OnExit clears the mist and dragon and resets the animation layers.
 */
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;
using KizunaMod;
using R2API;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
    /// <summary>Zabuza: Water Dragon into Decapitation. Mist goes up, he makes the seal and the dragon flies out, holds frozen in the air, then dives into them; he leaps in and comes down with the cut.</summary>
    public class IceDragonZabuza : KizunaPart
    {
        /// <summary>
        /// These three set where the dragon starts, relative to his feet: back, to his right and
        /// up.
        /// </summary>
        const float massBack = 1.2f;   // over his shoulder, not over his head
        const float massAside = 1.8f;  // off the side he's standing
        const float massHeight = 3.8f; // above his hands, clear of the seal

        /// <summary>
        /// Leap passes swing / slamFrame as the clip's duration, so 45% of the clip elapses exactly
        /// at burst; example: swing 0.9 gives 2.0 s, and 45% of that is 0.9.
        /// </summary>
        const float slamFrame = 0.45f; // fraction of Decapitation's clip where the cut lands

        GameObject mist;
        GameObject dragon;
        DragonFlight flight;
        /// <summary>
        /// Set in Dragon as curve length over rise time and used again for the dive's timeScale.
        /// </summary>
        float dragonSpeed;
        /// <summary>
        /// Straight distance from the apex to just above the target, the dive's full length.
        /// </summary>
        float lineLength;
        bool roared;

        float leapHeight = 5f;            // over the dragon's path
        float landShort = 1.4f;           // the foot he lands at, short, so he isn't standing on the blast's centre
        Vector3 leapFrom;
        Vector3 leapTo;
        bool leaping;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            var size = combo["domeRadius"] + 1.5f;
            // Taken before Appear, so one puff marks where he was and one where he arrives.
            var where = characterBody.corePosition;

            Appear(Frame(combo["zabuzaSide"], -combo["standDistance"], 0f));
            Puff(where);
            Puff(characterBody.corePosition);
            PlayAnimation("Gesture, Override", "MistSeal", "ThrowBomb.playbackRate", 0.7f, 0f);
            Util.PlaySound(ZabuzaSounds.mist, gameObject);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Mist, 1f, true);

            if (ZabuzaAssets.mistVisual)
            {
                mist = Object.Instantiate(ZabuzaAssets.mistVisual, target, Quaternion.identity);
                mist.transform.localScale = Vector3.one * size;

                var rolling = mist.GetComponent<MistVisual>();
                // The mist is sized both by scale and through MistVisual.Begin when that component
                // exists.
                if (rolling) rolling.Begin(size);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            // Held in place except while the leap arc moves him.
            if (!leaping) Hold();

            if (Passed("dragon")) Dragon();

            // The growl comes 0.35 s after the dragon is launched, once.
            if (!roared && flight && Since("dragon") >= 0.35f)
            {
                roared = true;
                Util.PlaySound(ZabuzaSounds.dragon, gameObject);
            }

            // Zero timeScale freezes the dragon where it is.
            if (Passed("freeze") && flight) flight.timeScale = 0f;

            if (Passed("dive") && flight)
            {
                flight.timeScale = lineLength / Mathf.Max(0.1f, dragonSpeed * combo["diveTime"]);
                Util.PlaySound(ZabuzaSounds.dragon, gameObject);
            }

            if (Passed("impact")) Impact();

            // the dragon melts a moment after the impact
            if (dragon && Since("impact") > 0.25f) Unfrozen();

            if (Passed("leap")) Leap();

            // The arc progress runs from 0 at leap to 1 at burst, with the span floored at 0.1.
            if (leaping) Track(Arc(leapFrom, leapTo, Since("leap") / Mathf.Max(0.1f, combo["burst"] - combo["leap"]), leapHeight), 150f);

            if (Passed("burst")) Last();
        }

        void Dragon()
        {
            PlayAnimation("Gesture, Override", "Dragon", "ThrowBomb.playbackRate", 3.5f / 7.5f, 0f);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Dragon, 1f, true);
            Util.PlaySound(ZabuzaSounds.mist, gameObject);
            // Without the effect asset, lineLength and dragonSpeed stay zero and flight stays
            // null, so the freeze and dive steps do nothing.
            if (!ZabuzaAssets.dragonEffect) return;

            var hands = characterBody.footPosition - forward * massBack + right * massAside + Vector3.up * massHeight;
            var start = KizunaCombos.IceDragonApex(combo, target, forward);
            var end = target + Vector3.up * 0.5f;
            var away = (end - start).normalized; // straight at them
            lineLength = Vector3.Distance(start, end); // end to end of the dive

            var curveLength = DragonFlight.CurveLength(hands, start, away);
            // Example: freeze 1.75 s after the dragon gives a rise time of 1.4; with a curve of 14
            // the speed becomes 10.
            var riseTime = Mathf.Max(0.1f, combo["freeze"] - combo["dragon"] - 0.35f); // arrives a beat before they're frozen

            dragonSpeed = curveLength / riseTime;

            dragon = Object.Instantiate(ZabuzaAssets.dragonEffect, hands, Quaternion.LookRotation(away));

            var effect = dragon.GetComponent<EffectComponent>();
            if (effect)
            {
                effect.effectData = new EffectData
                {
                    origin = hands,
                    start = start,
                    rotation = Quaternion.LookRotation(away),
                    scale = lineLength,
                    genericFloat = (curveLength + lineLength) / dragonSpeed
                };
            }

            var timer = dragon.GetComponent<DestroyOnTimer>();
            // Its timer is set to the whole combo length; Unfrozen or OnExit normally remove it
            // sooner.
            if (timer) timer.duration = combo.duration;

            flight = dragon.GetComponent<DragonFlight>();
            if (flight) flight.quiet = true; // its growls are played from here

            // Shares the dragon's transform under the name Dragon for other parts of the combo.
            if (dragon) Kizuna.Publish(gameObject, "Dragon", dragon.transform);
        }

        void Impact()
        {
            Shake(target, 4f, 0.4f);
            // Shake plays everywhere, but damage is fired only on the authority.
            if (!isAuthority) return;

            var blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.radius = combo["impactRadius"];
            blast.baseDamage = damageStat * combo["impactDamage"];
            blast.baseForce = 600f;
            blast.bonusForce = Vector3.up * 400f;
            // the impact carries the water mark
            DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.water);
            blast.Fire();
        }

        void Unfrozen()
        {
            if (ZabuzaAssets.splashEffect) EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData { origin = target + Vector3.up * 0.5f, scale = 5f }, false);

            Object.Destroy(dragon);
            dragon = null;
            flight = null;
        }

        void Leap()
        {
            // Span from leap to burst, floored at 0.1, used for the clip timing and the sword
            // trail length.
            var swing = Mathf.Max(0.1f, combo["burst"] - combo["leap"]);

            PlayCrossfade("FullBody, Override", "Decapitation", "Roll.playbackRate", swing / slamFrame, 0.05f);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation, 1f, true);
            Util.PlaySound(ZabuzaSounds.swing, gameObject);
            SwordTrail.Emit(gameObject, swing + 0.3f);

            Puff(characterBody.corePosition);

            leapFrom = characterBody.footPosition;
            var away = leapFrom - target;
            away.y = 0f;
            // He lands landShort from the target on his own side, or on the target if he stands
            // within 0.1 m of it.
            leapTo = Kizuna.Ground(target + (away.sqrMagnitude > 0.01f ? away.normalized * landShort : Vector3.zero), 3f, 8f);
            Face(target - leapFrom);
            leaping = true;
        }

        void Last()
        {
            leaping = false;
            Hover();

            // The burst faces the level direction from where the leap began.
            var lunge = Kizuna.Level(target - leapFrom, forward);

            if (ZabuzaAssets.decapitationEffect) EffectManager.SpawnEffect(ZabuzaAssets.decapitationEffect, new EffectData { origin = target, rotation = Quaternion.LookRotation(lunge), scale = combo.radius * 0.5f }, false);

            Util.PlaySound(ZabuzaSounds.slam, gameObject);
            Shake(target, 6f, 0.6f);
            if (!isAuthority) return;

            var type = DamageTypeCombo.GenericSpecial;
            // Adds a one-second stun to the GenericSpecial damage.
            type.damageType |= DamageType.Stun1s;

            var burst = FinalBlast(type);
            burst.baseForce = 1200f;
            burst.bonusForce = Vector3.up * 800f;
            KizunaMarks.Mark(burst, KizunaMarks.longStun);
            DamageAPI.AddModdedDamageType(burst, ZabuzaDamage.cut);
            DamageAPI.AddModdedDamageType(burst, ZabuzaDamage.decapitation);
            burst.Fire();
        }

        static void Puff(Vector3 at)
        {
            if (ZabuzaAssets.vanishEffect) EffectManager.SpawnEffect(ZabuzaAssets.vanishEffect, new EffectData { origin = at, scale = 1f }, false);
        }

        void Shake(Vector3 at, float amplitude, float seconds)
        {
            // The shake reaches out to four times the combo radius.
            var wave = new Wave { amplitude = amplitude, frequency = 22f, cycleOffset = 0f };

            ShakeEmitter.CreateSimpleShakeEmitter(at, wave, seconds, combo.radius * 4f, true);
        }


        public override void OnExit()
        {
            if (mist)
            {
                var rolling = mist.GetComponent<MistVisual>();
                // A MistVisual fades out on its own; without one, the mist object is destroyed at
                // once.
                if (rolling) rolling.FadeOut();
                else Object.Destroy(mist);
            }

            if (dragon) Object.Destroy(dragon);

            // Both override layers are faded back to empty so no clip lingers after the combo.
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);

            base.OnExit();
        }
    }
}
