using EntityStates;
using RoR2;
using UnityEngine;
using KizunaMod;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
  /// <summary>Truth Cleaver - a blade rises at the marked boss, Zabuza mounts its hilt and rides it, and
  /// the strike decapitates the boss before the blade breaks apart.</summary>
  public class TruthCleaverZabuza : ZabuzaKizunaPart
  {
    private const float growTime = 0.25f;
    private const float breakAfter = 1f;

    private GameObject blade;
    private bool riding;
    private bool leaping;
    private bool broken;

    public override void OnEnter()
    {
      base.OnEnter();
      // Without a combo there is nothing to stage, so every step below is skipped.
      if (combo == null) { return; }
      // He starts on the combo's side of the boss, standDistance back from it.
      Arrive(Frame(combo["zabuzaSide"], -combo["standDistance"]));
    }

    public override void FixedUpdate()
    {
      base.FixedUpdate();
      if (combo == null) { return; }

      if (Passed("forge")) { Forge(); }
      if (Passed("mount")) { Mount(); }

      if (Passed("fall"))
      {
        // The playback rate stretches the clip over the time from fall to impact; with a slamFrame
        // of 0.45 and a 0.9 second gap the rate is 2.
        PlayCrossfade("FullBody, Override", "Decapitation", "Roll.playbackRate",
          (combo["impact"] - combo["fall"]) / slamFrame, 0.05f);

        StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation);
        Util.PlaySound(ZabuzaSounds.swing, gameObject);
        // The trail outlasts the swing by 0.2 seconds so it is still visible at impact.
        SwordTrail.Emit(gameObject, combo["impact"] - combo["fall"] + 0.2f);
      }

      if (Passed("impact")) { Impact(); }

      if (Passed("jump"))
      {
        riding = false;
        leaping = true;
        LeapTo(Kizuna.Ground(Frame(combo["zabuzaSide"] * 2f, -4f), 4f, 14f), 0.5f, 1.5f, false);
      }

      // The blade breaks off a moment after the decapitation.
      if (!broken && blade && fixedAge >= combo["impact"] + breakAfter) { Break(); }

      // The body rides the hilt while mounted.
      if (riding)
      {
        // The hilt moves with the blade, so the target point is read again each tick rather than
        // once at mount.
        Track(Pommel(fixedAge), 200f);
      }

      // After the jump off the blade, the leap owns the body until it lands.
      else if (leaping) { leaping = KeepLeaping(); }
      else { Hold(); }
      Face(target - characterBody.footPosition);
    }

    /// The blade is raised at the boss with a slam and a jolt.
    private void Forge()
    {
      blade = Cleaver(combo["bladeLength"], true);
      Util.PlaySound(ZabuzaSounds.slam, gameObject);
      Shake(target, 2f, 0.4f);
    }

    /// Zabuza vanishes in a puff and reappears on the hilt.
    private void Mount()
    {
      Vector3 hilt = Pommel(fixedAge);
      Puff(characterBody.corePosition, 1f);
      if (isAuthority)
      {
        // Only the authority moves the body, while the puffs play on every client.
        TeleportHelper.TeleportBody(characterBody, hilt);
        if (characterMotor)
        {
          characterMotor.velocity = Vector3.zero;
          // A brief unground keeps the motor from snapping him back to the floor under the hilt.
          characterMotor.Motor.ForceUnground(0.1f);
        }
      }
      Puff(hilt + Vector3.up * 1.1f, 1.3f);

      PlayCrossfade("FullBody, Override", "Arrive", "Roll.playbackRate", 0.5f, 0.05f);
      Util.PlaySound(ZabuzaSounds.mist, gameObject);
      riding = true;
    }

    /// The top of the hilt, where Zabuza stands while riding the blade.
    private Vector3 Pommel(float time)
    {
      // The pommel sits above the hilt by the prop's back offset, scaled the same way as the
      // blade, plus 0.05 so his feet clear it.
      return KizunaCombos.TruthHilt(combo, target, time) +
        Vector3.up * (ZabuzaKizunaPart.PropBack() * combo["bladeLength"] / ZabuzaKizunaPart.PropLength() +
                      0.05f);
    }

    /// The decapitating strike, with a burst of light at the boss.
    private void Impact()
    {
      DecapitationBurst(target, forward, combo.radius * 0.55f);
      GameObject flare = Kizuna.Shared("NarutoSixPaths.OrbBurst");
      if (flare){ EffectManager.SpawnEffect(flare, new EffectData { origin = target + Vector3.up, scale = combo.radius * 0.5f }, false); }

      Shake(target, 7f, 0.7f);
      LastBlow(Vector3.up * 1200f, false);
    }

    /// The blade shatters - shining bursts run down its length, then it is gone.
    private void Break()
    {
      broken = true;
      GameObject flare = Kizuna.Shared("NarutoSixPaths.OrbBurst");
      if (flare && blade)
      {
        for (int i = 0; i < 4; i++)
        {
          EffectManager.SpawnEffect(flare,
            new EffectData { origin = blade.transform.position + Vector3.down * (combo["bladeLength"] * (0.15f + 0.22f * i)), scale = 2.2f },
            false);
        }
      }

      Object.Destroy(blade);
      blade = null;
    }

    public override void Update()
    {
      base.Update();
      // Update runs per frame, so it uses age rather than fixedAge and stops once the blade is
      // destroyed.
      if (combo == null || !blade) { return; }

      // The blade stays pinned at the hilt, pointing down, and grows to its full length.
      float surfaced = Mathf.SmoothStep(0f, 1f, (age - combo["forge"]) / growTime);
      blade.transform.SetPositionAndRotation(
        KizunaCombos.TruthHilt(combo, target, age),
        Quaternion.LookRotation(Vector3.down, forward));
      // Scale is blade length over prop length, so a prop of length 2 and a blade of 6 gives a
      // scale of 3 before the grow factor.
      blade.transform.localScale = Vector3.one * (combo["bladeLength"] / ZabuzaKizunaPart.PropLength()) * surfaced;
    }
  }
}
