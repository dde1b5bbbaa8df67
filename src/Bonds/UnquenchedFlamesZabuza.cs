using RoR2;
using UnityEngine;
using KizunaMod;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
  // Zabuza's Water Dragon drives down onto the boss from over his shoulder. He vanishes into the mist,
  // reappears at the kill spot, leaps in and decapitates the boss.
  public class UnquenchedFlamesZabuza : ZabuzaKizunaPart
  {
    // The dragon launches from behind, beside and above his shoulder.
    private const float massBack = 1.2f;
    private const float massAside = 1.8f;
    private const float massHeight = 3.8f;
    private const float leapHeight = 1.5f;
    private const float landShort = 1.3f;

    private bool roared;
    private bool leaping;

    public override void OnEnter()
    {
      base.OnEnter();
      if (combo == null) { return; }
      Arrive(Frame(combo["zabuzaSide"], -combo["standDistance"]));
    }

    public override void FixedUpdate()
    {
      base.FixedUpdate();
      if (combo == null) { return; }

      if (Passed("dragon")) { Dragon(); }
      // The roar trails the summon by 0.35 seconds and plays once.
      if (!roared && Since("dragon") >= 0.35f) { roared = true; Util.PlaySound(ZabuzaSounds.dragon, gameObject); }

      if (Passed("impact")) { Impact(); }
      if (Passed("vanish")) { Vanish(); }
      if (Passed("strike")) { Strike(); }
      if (Passed("last")) { Last(); }

      // a mid-air LeapTo owns the body until it lands
      if (leaping) { leaping = KeepLeaping(); }
      else { Hold(); }

      // After the vanish he stops turning to face the boss, because Strike and the leap set his
      // heading.
      if (!leaping && fixedAge < combo["vanish"]) { Face(target - characterBody.footPosition); }
    }

    /// The dragon is summoned and sent down at the boss.
    private void Dragon()
    {
      PlayAnimation("Gesture, Override", "Dragon", "ThrowBomb.playbackRate", 0.46666667f);
      StormVoice.Say(gameObject, ZabuzaVoiceLines.Dragon);
      Util.PlaySound(ZabuzaSounds.mist, gameObject);
      // Without the effect asset the animation and sounds still play, but no dragon is spawned.
      if (!ZabuzaAssets.dragonEffect) { return; }

      Vector3 origin = characterBody.footPosition - forward * massBack + right * massAside +
                       Vector3.up * massHeight;

      // The dragon rises to its apex, then dives onto the boss.
      Vector3 crest = KizunaCombos.IceDragonApex(combo, target, forward);
      Vector3 spike = target + Vector3.up * 0.5f;
      Vector3 drop = (spike - crest).normalized;
      // The dive has to land 0.35 seconds early so the effect reaches the boss by impact; it is
      // kept to at least 0.1 seconds so it never reaches zero or goes negative.
      float strikeIn = Mathf.Max(0.1f, combo["impact"] - combo["dragon"] - 0.35f);
      GameObject dragon = Keep(Object.Instantiate(ZabuzaAssets.dragonEffect, origin, Quaternion.LookRotation(drop)));
      EffectComponent effect = dragon.GetComponent<EffectComponent>();
      if (effect) { effect.effectData = new EffectData { origin = origin, start = crest,
        rotation = Quaternion.LookRotation(drop), scale = Vector3.Distance(crest, spike), genericFloat = strikeIn }; }

      DestroyOnTimer timer = dragon.GetComponent<DestroyOnTimer>();
      // The effect is kept alive for the whole combo, not for its default lifetime.
      if (timer) { timer.duration = combo.duration; }
    }

    /// The dragon strikes the boss and raises a mist around it.
    private void Impact()
    {
      Splash(target + Vector3.up * 0.5f, 7f);
      Shake(target, 4.5f, 0.45f);
      RaiseMist(target, combo["steamRadius"]);
      Util.PlaySound(ZabuzaSounds.splash, gameObject);
      Water(target + Vector3.up, combo["impactRadius"], combo["impactDamage"], 500f, 1f, false);
    }

    /// The mist takes him and he is hidden.
    private void Vanish()
    {
      Puff(characterBody.corePosition, 1.2f);
      SetHidden(true);
    }

    /// He reappears at the kill spot and leaps in to land just short of the boss.
    private void Strike()
    {
      Vector3 spot = Appear(KizunaCombos.SilentKillSpot(combo, target, forward));
      // He shows again only after Appear has moved him, so he is never seen at the old spot.
      SetHidden(false);

      Puff(spot + Vector3.up * 1.1f, 1.2f);
      StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation);

      Vector3 gap = spot - target;
      // The gap is flattened so the landing sits on the ground plane around the boss.
      gap.y = 0f;
      // If he reappears right on top of the boss, the direction is undefined, so he lands at the
      // boss itself.
      Vector3 land = Kizuna.Ground(target + (gap.sqrMagnitude > 0.01f ? gap.normalized * landShort : Vector3.zero), 3f, 6f);
      leaping = true;

      // The leap lasts exactly from strike to last, so he lands as the final blow falls.
      LeapTo(land, combo["last"] - combo["strike"], leapHeight, true);
    }

    /// He lands and decapitates the boss, and the mist clears.
    private void Last()
    {
      // Leaping is cleared by hand so Hold takes the body again this tick even if the leap has not
      // finished.
      leaping = false;
      Hover();
      DecapitationBurst(target, target - characterBody.footPosition, combo.radius * 0.5f);

      ClearMist();
      Shake(target, 6f, 0.6f);

      LastBlow(Vector3.up * 800f, false);
    }
  }
}
