using EntityStates;
using RoR2;
using UnityEngine;
using KizunaMod;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
  /// <summary>Whirlpool Prison - Zabuza seals the boss in a ball of water, it spins into a vortex around
  /// it, then erupts into a column that throws the boss upward.</summary>
  public class WhirlpoolPrisonZabuza : ZabuzaKizunaPart
  {
    /// <summary>How long the casing takes to seal around the boss.</summary>
    private const float closeTime = 0.3f;

    /// <summary>How fast it spins at full fury.</summary>
    private const float spinSpeed = 900f;

    /// <summary>How often water is flung up the inside of the casing.</summary>
    private const float flingGap = 0.06f;

    private const float geyserTime = 0.35f;
    private const float columnStep = 1.4f;
    private const float rainGap = 0.08f;

    /// <summary>The upward force of the final launch.</summary>
    private const float launchForce = 3200f;

    private GameObject prison;
    private Vector3 center;
    private float prisonScale;
    private int ticksDone;
    private float nextFling;
    private float spin;

    private int columnDone;
    private float nextRain;

    public override void OnEnter()
    {
      base.OnEnter();
      if (combo == null) { return; }
      Arrive(Frame(combo["zabuzaSide"], -combo["standDistance"]));
      center = KizunaCombos.PrisonCenter(combo, target);
    }

    public override void FixedUpdate()
    {
      base.FixedUpdate();
      if (combo == null) { return; }

      Hold();
      Face(target - characterBody.footPosition);

      if (Passed("seal"))
      {
        PlayAnimation("Gesture, Override", "MistSeal", "ThrowBomb.playbackRate", 0.6f);
        StormVoice.Say(gameObject, ZabuzaVoiceLines.Dragon);
        Util.PlaySound(ZabuzaSounds.mist, gameObject);
      }
      if (Passed("prison")) { Close(); }

      // There is always at least one tick, so the division below never divides by zero.
      int ticks = Mathf.Max(1, Mathf.RoundToInt(combo["prisonTicks"]));
      float tickTime = (combo["plunge"] - combo["prison"]) / ticks;
      // Ticks fall at the midpoints of equal slices between prison and plunge; the loop catches up
      // if a frame skips more than one.
      while (ticksDone < ticks && fixedAge >= combo["prison"] + tickTime * (ticksDone + 0.5f))
      {
        // The index is 1-based, so odd ticks fall on the 1st, 3rd and so on and carry the splash
        // sound.
        PrisonBlow(++ticksDone);
      }

      // Water is flung only during the plunge, from plunge until geyser.
      if (fixedAge >= combo["plunge"] && fixedAge < combo["geyser"] && fixedAge >= nextFling) { Fling(); }
      if (Passed("geyser")) { Geyser(); }

      // Column runs every tick after the geyser, and columnDone keeps each band from being raised
      // twice.
      if (fixedAge >= combo["geyser"]) { Column(); }
      if (fixedAge >= combo["geyser"] + 0.45f && fixedAge >= nextRain) { Rain(); }
    }

    /// The water ball closes around the boss, starting tiny and growing in Update.
    private void Close()
    {
      // The ball is spawned at twice the prison radius, its diameter.
      prison = WaterBall(center, combo["prisonRadius"] * 2f);
      if (prison)
      {
        prisonScale = prison.transform.localScale.x;
        // The real full scale is stored first, and the ball then starts at 5 percent of it.
        prison.transform.localScale = Vector3.one * prisonScale * 0.05f;
      }
      Splash(center, 4f);
      Util.PlaySound(ZabuzaSounds.splash, gameObject);
      Util.PlaySound(ZabuzaSounds.dragon, gameObject);
    }

    /// Drowning ticks while the boss is held.
    private void PrisonBlow(int index)
    {
      if (index % 2 == 1) Util.PlaySound(ZabuzaSounds.splash, gameObject);
      // The negative force pulls bosses inward and holds them in the prison.
      Water(center, combo["prisonRadius"] + 1f, combo["prisonDamage"], -300f, 0.5f, true);
    }

    /// Water climbs up the inside of the casing on two opposite sides.
    private void Fling()
    {
      nextFling = fixedAge + flingGap;
      float shear = fixedAge * 520f;
      for (int i = 0; i < 2; i++)
      {
        Vector3 bearing = Quaternion.AngleAxis(shear + 180f * i, Vector3.up) * forward;
        // The two sides are offset by half a cycle, so one climbs while the other resets.
        float climb = Mathf.Repeat(fixedAge * 3f + i * 0.5f, 1f);
        Splash(center + bearing * combo["prisonRadius"] * 0.9f + Vector3.up * (climb * 2.4f - 1.2f), 1.3f);
      }
    }

    /// It erupts - the blast under the boss launches it upward.
    private void Geyser()
    {
      Splash(Kizuna.Ground(target, 3f, 6f), 7f);
      Util.PlaySound(ZabuzaSounds.dragon, gameObject);
      Util.PlaySound(ZabuzaSounds.splash, gameObject);
      Shake(target, 6f, 0.7f);
      PlayAnimation("Gesture, Override", "Dragon", "ThrowBomb.playbackRate", 0.4f);
      LastBlow(Vector3.up * launchForce, true);
    }

    /// The column rises band by band from the ground.
    private void Column()
    {
      // For example a height of 7 with a step of 1.4 gives 5 bands.
      int bands = Mathf.CeilToInt(combo["geyserHeight"] / columnStep);
      float lift = Mathf.Clamp01(Since("geyser") / geyserTime);
      Vector3 ground = Kizuna.Ground(target, 3f, 6f);
      // Band 0 fires as soon as the geyser starts, and bands fire all at once if a frame is late.
      while (columnDone < bands && columnDone <= lift * bands)
      {
        // Bands shrink with height, from 3.2 at the ground down by up to one step.
        Splash(ground + Vector3.up * (columnStep * columnDone), 3.2f - columnStep * columnDone / bands);
        columnDone++;
      }
    }

    /// Water drops back down once the column's above it
    private void Rain()
    {
      nextRain = fixedAge + rainGap;
      Vector2 spot = Random.insideUnitCircle * combo.radius * 0.6f;
      Splash(Kizuna.Ground(target + new Vector3(spot.x, 0, spot.y), 3f, 6f), 1.6f);
    }

    public override void Update()
    {
      base.Update();
      if (combo == null || !prison) { return; }

      // ease-out pop as it snaps shut
      float close = Mathf.Clamp01((age - combo["prison"]) / closeTime);
      // For example at half the close time the scale is 1 - 0.25, or 75 percent.
      float scale = prisonScale * (1f - (1f - close) * (1f - close));

      // it stretches tall and spins faster once the plunge starts
      float climb = Mathf.Clamp01((age - combo["plunge"]) / 0.4f);
      // Spin builds up over time, so when the speed changes the rotation keeps going instead of
      // jumping.
      spin += Mathf.Lerp(60f, spinSpeed, climb) * Time.deltaTime;
      Vector3 shape = new Vector3(Mathf.Lerp(1f, 0.85f, climb), Mathf.Lerp(1f, 1.45f, climb),
        Mathf.Lerp(1f, 0.85f, climb)) * scale;

      // the wobble of a compressed sphere
      shape *= 1f + 0.05f * Mathf.Sin(age * 16f);

      Vector3 position = center;
      if (age >= combo["geyser"])
      {
        // the casing rises with the column and thins as it stretches
        float heave = Mathf.Clamp01((age - combo["geyser"]) / geyserTime);
        position = center + Vector3.up * (combo["geyserHeight"] * 0.5f * heave);
        shape = new Vector3(shape.x * (1f - 0.6f * heave), shape.y * (1f + 4f * heave),
          shape.z * (1f - 0.6f * heave));
        // The casing is removed only when the rise is complete, and returning early skips writing
        // to the destroyed object.
        if (heave >= 1f)
        {
          // fully risen - the casing bursts
          Splash(position, 4f);
          Object.Destroy(prison);
          prison = null;
          return;
        }
      }

      prison.transform.SetPositionAndRotation(position, Quaternion.AngleAxis(spin, Vector3.up));
      prison.transform.localScale = shape;
    }
  }
}
