/*
 * Holds small per-body components and static helpers that skills call into. LaunchFlight lends a
 * body fall-damage immunity and reduced air control from a launch until landing or a six-second
 * cap, and restores both when destroyed. AirChain and ZabuzaCast are per-body state holders
 * created on demand through Get. Targets wraps physics and BullseyeSearch queries. Later runs
 * delayed actions from the application's fixed update. LightFade and ScaleIn animate spawned
 * effects each time they are enabled.
 */
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
	public class LaunchFlight : MonoBehaviour
	{
		public const float airControl = 0.1f;

		private const float maxDuration = 6f;

		private const float minAirTime = 0.2f;

		private CharacterBody body;

		private CharacterMotor motor;

		private float normalAirControl;

		private bool ownFallImmunity;

		private float age;

		private bool airborne;

		/// <summary>
		/// Calling Begin again on a body in flight restarts the timers instead of stacking. The
		/// pre-launch state from the first Awake is kept. keepControl leaves the motor's air
		/// control untouched.
		/// </summary>
		public static void Begin(CharacterBody body, bool keepControl = false)
		{
			if (!body)
			{
				return;
			}
			var flight = body.GetComponent<LaunchFlight>();
			if (!flight)
			{
				// AddComponent runs Awake before the flag is set below, so ownFallImmunity records
				// the body's state from before the launch.
				flight = body.gameObject.AddComponent<LaunchFlight>();
			}
			flight.age = 0f;
			flight.airborne = false;
			body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
			if (flight.motor && !keepControl)
			{
				flight.motor.airControl = airControl;
			}
		}

		private void Awake()
		{
			body = GetComponent<CharacterBody>();
			motor = GetComponent<CharacterMotor>();
			ownFallImmunity = body && (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;
			if (motor)
			{
				normalAirControl = motor.airControl;
			}
		}

		private void FixedUpdate()
		{
			age += Time.fixedDeltaTime;
			// Landing counts only after the body has been seen off the ground and minAirTime has
			// passed, so a launch that starts grounded does not end on its first step. Without a
			// motor, only the six-second limit ends it.
			if (motor && !motor.isGrounded)
			{
				airborne = true;
			}
			if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration)
			{
				Destroy(this);
			}
		}

		/// <summary>
		/// Undoing the flag and the air control here covers both normal expiry and outside removal. A
		/// body that had the flag before the launch keeps it.
		/// </summary>
		private void OnDestroy()
		{
			if (body && !ownFallImmunity)
			{
				body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
			}
			if (motor)
			{
				motor.airControl = normalAirControl;
			}
		}
	}
	public class AirChain : MonoBehaviour
	{
		/// <summary>
		/// Cleared on every physics step while the motor is grounded.
		/// </summary>
		public bool spent;

		private CharacterMotor motor;

		public static AirChain Get(GameObject body)
		{
			var airChain = body.GetComponent<AirChain>();
			if (!airChain)
			{
				return body.AddComponent<AirChain>();
			}
			return airChain;
		}

		/// <summary>
		/// True when the aim is at least degrees below horizontal; with 30, normalized y must be ≤
		/// −0.5. A near-zero vector returns false instead of being normalized.
		/// </summary>
		public static bool LookingDown(Vector3 aim, float degrees)
		{
			return aim.sqrMagnitude > 0.0001f && aim.normalized.y <= -Mathf.Sin(degrees * Mathf.Deg2Rad);
		}

		private void Awake()
		{
			motor = GetComponent<CharacterMotor>();
		}

		private void FixedUpdate()
		{
			if (motor && motor.isGrounded)
			{
				spent = false;
			}
		}
	}
	public class ZabuzaCast : MonoBehaviour
	{
		public Vector3 wallInto;

		public static ZabuzaCast Get(GameObject body)
		{
			var zabuzaCast = body.GetComponent<ZabuzaCast>();
			if (!zabuzaCast)
			{
				return body.AddComponent<ZabuzaCast>();
			}
			return zabuzaCast;
		}
	}
	internal static class Targets
	{
		/// <summary>
		/// Returns true on the first living hurtbox in range that is not self and that
		/// FriendlyFireManager lets team hit. Trigger colliders are included.
		/// </summary>
		public static bool EnemyNear(GameObject self, TeamIndex team, Vector3 point, float radius)
		{
			var own = self ? self.GetComponent<HealthComponent>() : null;
			foreach (var collider in Physics.OverlapSphere(point, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
			{
				var hurtBox = collider.GetComponent<HurtBox>();
				if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive && hurtBox.healthComponent != own && FriendlyFireManager.ShouldDirectHitProceed(hurtBox.healthComponent, team))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With results sorted by angle, this returns the living hurtbox with a body nearest the
		/// aim direction, with self excluded. Null means none qualified.
		/// </summary>
		public static HurtBox UnderCrosshair(GameObject self, TeamIndex team, Ray aim, float range, float angle, bool sight = true)
		{
			var bullseyeSearch = new BullseyeSearch
			{
				teamMaskFilter = TeamMask.GetEnemyTeams(team),
				filterByLoS = sight,
				searchOrigin = aim.origin,
				searchDirection = aim.direction,
				sortMode = BullseyeSearch.SortMode.Angle,
				maxDistanceFilter = range,
				maxAngleFilter = angle
			};
			bullseyeSearch.RefreshCandidates();
			bullseyeSearch.FilterOutGameObject(self);
			foreach (var result in bullseyeSearch.GetResults())
			{
				if (result && result.healthComponent && result.healthComponent.alive && result.healthComponent.body)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Results are sorted by distance and deduplicated by HealthComponent, so a body with
		/// several hurtboxes appears once, through its first-listed hurtbox. The 180-degree angle
		/// makes direction irrelevant.
		/// </summary>
		public static List<HurtBox> Near(TeamIndex team, Vector3 point, float radius, bool sight = false)
		{
			var bullseyeSearch = new BullseyeSearch
			{
				teamMaskFilter = TeamMask.GetEnemyTeams(team),
				filterByLoS = sight,
				searchOrigin = point,
				searchDirection = Vector3.up,
				sortMode = BullseyeSearch.SortMode.Distance,
				maxDistanceFilter = radius,
				maxAngleFilter = 180f
			};
			bullseyeSearch.RefreshCandidates();
			var found = new List<HurtBox>();
			var seen = new HashSet<HealthComponent>();
			foreach (var result in bullseyeSearch.GetResults())
			{
				if (result && result.healthComponent && result.healthComponent.alive && seen.Add(result.healthComponent))
				{
					found.Add(result);
				}
			}
			return found;
		}

		public static HurtBox Nearest(TeamIndex team, Vector3 point, float radius)
		{
			// Relies on Near's distance ordering and does no line-of-sight check.
			var list = Near(team, point, radius);
			if (list.Count <= 0)
			{
				return null;
			}
			return list[0];
		}

		public static Vector3 AimPoint(GameObject self, Ray aim, float range)
		{
			// Hits world or entity colliders and ignores triggers; with no hit, the point at full
			// range along the ray is returned.
			if (Util.CharacterRaycast(self, aim, out var hitInfo, range, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
			{
				return hitInfo.point;
			}
			return aim.GetPoint(range);
		}

		public static Vector3 Ground(Vector3 point, float depth = 8f)
		{
			// Starting 1.5 above the point lets a point slightly inside the floor still find it,
			// and the ray reaches depth below the point. With no hit, the point comes back
			// unchanged.
			if (Physics.Raycast(point + Vector3.up * 1.5f, Vector3.down, out var hitInfo, depth + 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
			{
				return hitInfo.point;
			}
			return point;
		}

		public static TeamIndex TeamOf(CharacterBody body)
		{
			// A missing body or team component falls back to the player team.
			if (!body || !body.teamComponent)
			{
				return TeamIndex.Player;
			}
			return body.teamComponent.teamIndex;
		}
	}
	public static class Later
	{
		private struct Pending
		{
			public float at;

			public Action action;
		}

		private static readonly List<Pending> pending = new List<Pending>();

		private static bool hooked;

		public static int Waiting => pending.Count;

		public static int ticks;

		public static int ran;

		/// <summary>
		/// Delays are measured in Time.fixedTime. Seconds of zero or less run the action
		/// synchronously before Do returns.
		/// </summary>
		public static void Do(float seconds, Action action)
		{
			if (action == null)
			{
				return;
			}
			// The fixed-update hook is installed once on first use. Ending a run drops every
			// pending action without running it.
			if (!hooked)
			{
				hooked = true;
				RoR2Application.onFixedUpdate += Tick;
				Run.onRunDestroyGlobal += delegate
				{
					pending.Clear();
				};
			}
			if (seconds <= 0f)
			{
				Safe(action);
			}
			else
			{
				pending.Add(new Pending
				{
					at = Time.fixedTime + seconds,
					action = action
				});
			}
		}

		private static void Tick()
		{
			ticks++;
			if (pending.Count == 0)
			{
				return;
			}
			var fixedTime = Time.fixedTime;
			// Due entries are removed in place, and the index steps back so the next entry is not
			// skipped; due actions run in insertion order. Anything queued from inside one with a
			// positive delay waits for a later tick.
			for (var i = 0; i < pending.Count; i++)
			{
				if (!(pending[i].at > fixedTime))
				{
					var action = pending[i].action;
					pending.RemoveAt(i);
					i--;
					Safe(action);
				}
			}
		}

		/// <summary>
		/// Exceptions are logged and swallowed, so one failing action cannot stop the rest of the
		/// tick. ran counts attempts, including failures.
		/// </summary>
		private static void Safe(Action action)
		{
			try
			{
				ran++;
				action();
			}
			catch (Exception ex)
			{
				Log.Error("Later: " + ex);
			}
		}
	}
	public class LightFade : MonoBehaviour
	{
		public float duration = 0.3f;

		private Light lightSource;

		/// <summary>
		/// Captured once in Awake and restored on every enable, so a reused object fades from full
		/// again.
		/// </summary>
		private float intensity;

		private float age;

		private void Awake()
		{
			lightSource = GetComponent<Light>();
			intensity = (lightSource ? lightSource.intensity : 0f);
		}

		private void OnEnable()
		{
			age = 0f;
			if (lightSource)
			{
				lightSource.intensity = intensity;
			}
		}

		private void Update()
		{
			age += Time.deltaTime;
			if (lightSource)
			{
				// Linear fade: with duration 0.3 the light is at half intensity at 0.15 s and
				// stays at zero from 0.3 s on.
				lightSource.intensity = intensity * Mathf.Clamp01(1f - age / duration);
			}
		}

		/// <summary>
		/// Adds a fade to every Light in the prefab, including inactive children.
		/// </summary>
		public static void AddTo(GameObject prefab, float duration)
		{
			if (!prefab)
			{
				return;
			}
			foreach (var light in prefab.GetComponentsInChildren<Light>(includeInactive: true))
			{
				light.gameObject.AddComponent<LightFade>().duration = duration;
			}
		}
	}
	public class ScaleIn : MonoBehaviour
	{
		public float duration = 0.2f;

		public float startScale = 0.35f;

		public float delay;

		private Vector3 fullScale;

		private float age;

		private void Awake()
		{
			// The scale at Awake is the end size; each OnEnable restarts from startScale times it.
			fullScale = transform.localScale;
		}

		private void OnEnable()
		{
			age = 0f;
			Apply();
		}

		private void Update()
		{
			// Updating stops once delay plus duration has elapsed, leaving the last applied scale.
			if (!(age >= duration + delay))
			{
				age += Time.deltaTime;
				Apply();
			}
		}

		private void Apply()
		{
			// During the delay, progress clamps to 0 and startScale holds. After that an ease-out
			// applies: at progress 0.5 the factor is lerp(0.35, 1, 0.75) = 0.8375.
			var progress = Mathf.Clamp01((age - delay) / duration);
			transform.localScale = fullScale * Mathf.Lerp(startScale, 1f, 1f - (1f - progress) * (1f - progress));
		}
	}
}
