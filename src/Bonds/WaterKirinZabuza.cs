using RoR2;
using UnityEngine;
using KizunaMod;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
  // Zabuza's dragon rises, holds above the boss and dives onto it, while jets of water erupt around the
  // boss and Zabuza leaps in for the decapitation.
  public class WaterKirinZabuza : ZabuzaKizunaPart
  {
    // Back and out from his silhouette, aimed down into the landing point (see Dragon).
    private const float massBack = 1.2f;
    private const float massAside = 1.8f;
    private const float massHeight = 3.8f;
    private const float leapHeight = 5f;

    /// How far short of the boss he lands.
    private const float landShort = 1.4f;

    /// How often a new jet of water is raised.
    private const float floodGap = 0.07f;

    private GameObject dragon;
    private DragonFlight flight;
    private float dragonSpeed;
    private float lineLength;
    private bool roared;
    private bool leaping;

    // when the next jet may raise
    private float nextFlood;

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
      // The roar needs the flight component, so no dragon means no roar.
      if (!roared && flight && Since("dragon") >= 0.35f) { roared = true; Util.PlaySound(ZabuzaSounds.dragon, gameObject); }

      // The dragon halts at the top of its flight.
      if (Passed("hold") && flight) { flight.timeScale = 0f; }

      // Then dives so that it covers the line in diveTime.
      if (Passed("dive") && flight)
      {
        // The speed is scaled so the dive covers lineLength in diveTime; for example a 12 m line,
        // speed 4 and diveTime 1 give a scale of 3.
        flight.timeScale = lineLength / Mathf.Max(0.1f, dragonSpeed * combo["diveTime"]);
        Util.PlaySound(ZabuzaSounds.dragon, gameObject);
      }

      if (Passed("impact")) { Impact(); }

      // Jets fire from flood until burst, spaced at least floodGap apart; there is at most one per
      // tick.
      if (fixedAge >= combo["flood"] && fixedAge < combo["burst"] && fixedAge >= nextFlood) { Flood(); }

      if (Passed("leap")) { Leap(); }
      if (Passed("burst")) { Last(); }

      // a mid-air LeapTo owns the body until it lands
      if (leaping) { leaping = KeepLeaping(); }
      else { Hold(); }

      // He stops facing the boss once the leap starts, and the leap sets his heading.
      if (!leaping && fixedAge < combo["leap"]) { Face(target - characterBody.footPosition); }
    }

    /// The dragon is summoned and flies up towards its apex above the boss.
    private void Dragon()
    {
      PlayAnimation("Gesture, Override", "Dragon", "ThrowBomb.playbackRate", 0.46666667f);
      StormVoice.Say(gameObject, ZabuzaVoiceLines.Dragon);
      Util.PlaySound(ZabuzaSounds.mist, gameObject);
      if (!ZabuzaAssets.dragonEffect) { return; }

      Vector3 origin = characterBody.footPosition - forward * massBack + right * massAside +
                       Vector3.up * massHeight;
      Vector3 crest = KizunaCombos.IceDragonApex(combo, target, forward);
      Vector3 spike = target + Vector3.up * 0.5f;
      Vector3 to = (spike - crest).normalized;

      lineLength = Vector3.Distance(crest, spike);

      // The rise to the apex must be covered by the time the dragon holds.
      float curveLength = DragonFlight.CurveLength(origin, crest, to);
      // The rise must finish by hold, less the 0.35 second roar lead, and never in less than 0.1
      // seconds.
      float riseTime = Mathf.Max(0.1f, combo["hold"] - combo["dragon"] - 0.35f);
      // The speed is in curve length per second, so the rise ends exactly at hold at a timeScale
      // of 1.
      dragonSpeed = curveLength / riseTime;

      dragon = Keep(Object.Instantiate(ZabuzaAssets.dragonEffect, origin, Quaternion.LookRotation(to)));
      EffectComponent effect = dragon.GetComponent<EffectComponent>();
      // genericFloat is the time to cover the rise and the dive at base speed.
      if (effect) { effect.effectData = new EffectData { origin = origin, start = crest,   // his body is the origin, the apex the crest
        rotation = Quaternion.LookRotation(to), scale = lineLength, genericFloat = (curveLength + lineLength) / dragonSpeed }; }

      // keep the effect alive for the whole combo
      DestroyOnTimer timer = dragon.GetComponent<DestroyOnTimer>();
      if (timer) { timer.duration = combo.duration; }

      flight = dragon.GetComponent<DragonFlight>();
      // The dragon's transform is published so other parts of the bond can follow it.
      Kizuna.Publish(gameObject, "Dragon", dragon.transform);
    }

    /// The dragon strikes the boss.
    private void Impact()
    {
      Splash(target + Vector3.up * 0.5f, 6f);
      Shake(target, 4.5f, 0.45f);
      Water(target + Vector3.up, combo["impactRadius"], combo["impactDamage"], 600f, 1f, false);
    }

    /// One jet of water at a random bearing around the boss.
    private void Flood()
    {
      // The next jet is set before anything else, so a failed Ground call cannot make it fire
      // again every tick.
      nextFlood = fixedAge + floodGap;

      // Early jets sit close to the boss; later ones reach the full flood radius.
      float ring = Mathf.Clamp01((fixedAge - combo["flood"]) / Mathf.Max(0.1f, combo["burst"] - combo["flood"]));
      // The square root pushes jets outward early; a quarter of the way through, a jet is already
      // halfway between 2 and the flood radius.
      float reach = Mathf.Lerp(2f, combo["floodRadius"], Mathf.Sqrt(ring));
      Vector3 bearing = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * forward;
      Vector3 ground = Kizuna.Ground(target + bearing * reach, 3f, 6f) + Vector3.up * 0.2f;
      Splash(ground, 1.4f);
    }

    /// He leaps in to land just short of the boss.
    private void Leap()
    {
      StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation);
      Puff(characterBody.corePosition, 1f);

      Vector3 gap = characterBody.footPosition - target;
      gap.y = 0f;
      // This uses his current position, not a teleport spot, and allows up to 8 for the ground
      // search because the leap starts higher.
      Vector3 land = Kizuna.Ground(target + (gap.sqrMagnitude > 0.01f ? gap.normalized * landShort : Vector3.zero), 3f, 8f);
      leaping = true;

      LeapTo(land, combo["burst"] - combo["leap"], leapHeight, true);
    }

    /// He lands and decapitates the boss.
    private void Last()
    {
      leaping = false;
      Hover();
      DecapitationBurst(target, target - characterBody.footPosition, combo.radius * 0.5f);

      Splash(target + Vector3.up * 0.5f, 7f);
      Shake(target, 6f, 0.6f);

      LastBlow(Vector3.up * 900f, false);
    }
  }
}
