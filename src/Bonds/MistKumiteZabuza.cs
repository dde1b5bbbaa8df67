/*
 * Plays Zabuza's part of a combo in which he hides in mist and shows only for the odd-numbered
 * strikes. Three counters walk the strike times independently: shown fires showBefore early,
 * struck on time, and gone hideAfter late. Each one acts only on odd indices, so he appears, cuts
 * and vanishes once every other beat. At drop he is moved overhead and leaps down, and at last the
 * final blow lands and the mist is cleared.
 */
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;
using KizunaMod;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
    /// <summary>Zabuza: the Kirigakure hiding technique as a Kizuna sequence. He is gone into the mist and shows only for his strikes, every other beat — one cut, back into the mist, next spot — then drops from above into the last blow.</summary>
    public class MistKumiteZabuza : ZabuzaKizunaPart
    {
        /// <summary>
        /// Example: a strike at 3.0 s shows him at 2.84 s, cuts at 3.0 s and hides him again at
        /// 3.12 s.
        /// </summary>
        const float showBefore = 0.16f;   // he's back visible a beat before his sweep lands

        float hideAfter = 0.12f;          // and gone again a beat after it

        /// <summary>
        /// Each counter is the next strike index for its own step; even indices advance the counter
        /// without acting.
        /// </summary>
        int shown;
        int struck;
        int gone;
        bool dropping;
        /// <summary>
        /// Strike k plays sweeps[k / 2 % 2], so strikes 1, 3 and 5 play Slash1, Slash2 and Slash1.
        /// </summary>
        static readonly string[] sweeps = { "Slash1", "Slash2" };

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            Arrive(Frame(combo["zabuzaSide"], -combo["standDistance"], 0f));
            RaiseMist(target, combo["mistRadius"]);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("mist"))
            {
                PlayAnimation("Gesture, Override", "MistSeal", "ThrowBomb.playbackRate", 0.7f, 0f);
                StormVoice.Say(gameObject, ZabuzaVoiceLines.Mist, 1f, true);
            }

            if (Passed("vanish")) Vanish();

            var count = KizunaCombos.MistStrikeCount(combo);

            while (shown < count && fixedAge >= KizunaCombos.MistStrikeTime(combo, shown) - showBefore)
            {
                if (shown % 2 == 1) Show(shown);
                shown++;
            }

            while (struck < count && fixedAge >= KizunaCombos.MistStrikeTime(combo, struck))
            {
                if (struck % 2 == 1) Strike(struck);
                struck++;
            }

            while (gone < count && fixedAge >= KizunaCombos.MistStrikeTime(combo, gone) + hideAfter)
            {
                if (gone % 2 == 1) Vanish();
                gone++;
            }

            if (Passed("drop")) Drop();
            if (Passed("last")) Last();

            if (dropping) dropping = KeepLeaping();
            else Hold();
        }

        void Vanish()
        {
            Puff(characterBody.corePosition, 1.2f);
            SetHidden(true);
        }

        void Show(int k)
        {
            // He faces the target from where Appear actually put him.
            var arrived = Appear(KizunaCombos.MistStrikeSpot(combo, target, forward, k));
            Face(target - arrived);

            SetHidden(false);
            Puff(arrived + Vector3.up * 1.1f, 1.2f);
            PlayCrossfade("FullBody, Override", sweeps[k / 2 % sweeps.Length], "Roll.playbackRate", 0.61f, 0.03f);
            Util.PlaySound(ZabuzaSounds.swing, gameObject);
            SwordTrail.Emit(gameObject, 0.26f);
        }

        void Strike(int k)
        {
            var was = KizunaCombos.MistStrikeSpot(combo, target, forward, k);
            var lunge = Kizuna.Level(target - was, forward);

            // The slash is level and sideways to his lunge.
            Slash(target + Vector3.up * 1.1f, Vector3.Cross(Vector3.up, lunge), 2.4f);
            Util.PlaySound(ZabuzaSounds.cut, gameObject);
            Cut(target + Vector3.up, combo["strikeReach"], combo["strikeDamage"], false, 0.6f, false);
        }

        void Drop()
        {
            var overhead = target - forward * 1.2f + Vector3.up * combo["dropHeight"];

            // Only the authority moves the body: it is teleported overhead, its velocity is zeroed
            // and it is unground so the leap starts from the air.
            if (isAuthority)
            {
                TeleportHelper.TeleportBody(characterBody, overhead);

                if (characterMotor)
                {
                    characterMotor.velocity = Vector3.zero;
                    characterMotor.Motor.ForceUnground(0.1f);
                }
            }

            SetHidden(false);
            Puff(overhead + Vector3.up * 1.0f, 1.4f);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation, 1f, true);

            dropping = true;
            // Lands 1.2 m short of the target along forward, over the span from drop to last.
            LeapTo(Kizuna.Ground(target - forward * 1.2f, 3f, 8f), combo["last"] - combo["drop"], 0.5f, true);
        }

        void Last()
        {
            dropping = false;
            Hover();

            DecapitationBurst(target, forward, combo.radius * 0.5f);

            if (ZabuzaAssets.demonBurstEffect)
                EffectManager.SpawnEffect(ZabuzaAssets.demonBurstEffect, new EffectData { origin = Kizuna.Ground(target, 3f, 6f), scale = combo["mistRadius"] }, false);

            // The mist raised in OnEnter is cleared with the final blow.
            ClearMist();
            Shake(target, 6f, 0.6f);
            LastBlow(Vector3.up * 800f, false);
        }
    }
}
