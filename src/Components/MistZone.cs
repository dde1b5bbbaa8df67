using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
	// === A cloud that hides its owner ===
	//
	// Either one puff at the zone, which may follow the owner's feet, or a line
	// of puffs laid along the zone's forward vector. Every puff of a line is set
	// down on the ground by a raycast, and the line stops short at a wall.
	public class MistZone : MonoBehaviour
	{
		/// <summary>
		/// Every live zone registers here from Start and leaves in OnDestroy; lookups skip
		/// destroyed or ending entries rather than relying on removal order.
		/// </summary>
		public static readonly List<MistZone> all = new List<MistZone>();
		private static readonly int colorId = Shader.PropertyToID("_Color");

		public float radius = 10f;
		public float duration = 5f;
		// A following cloud stays at the owner's feet for as long as he has
		// the Kijin buff.
		public bool follow;
		// A line is a trail of puffs instead of a single one.
		public bool line;
		// An extra cloud neither replaces the owner's other clouds nor is
		// replaced by them.
		public bool extra;
		public float lineLength = 30f;
		public float lineMinLength = 6f;
		// How far back from the zone the line begins. Zero starts the line
		// exactly at the zone.
		public float lineBehind = 3f;
		// Line puffs are made sparser.
		private const float lineDensity = 0.5f;
		private const float lineVisualGap = 1f;
		// Other players' clouds are fainter.
		private const float othersAlpha = 0.35f;
		private const float othersDensity = 0.6f;
		// A following cloud is a little faint for its own player too.
		private const float followAlpha = 0.65f;
		private const float followDensity = 0.7f;
		private const float airHideTime = 2f;
		private const float airHideHeight = 8f;

		private ProjectileController controller;
		private GameObject visual;
		private float age;
		private bool ending;
		private float airborne;

		public GameObject Owner
		{
			get { return controller ? controller.owner : null; }
		}

		public bool Ending
		{
			get { return ending; }
		}

		/// <summary>
		/// True if any live cloud covers the point; with an owner given, only that owner's clouds
		/// count, and with none, every owner's do.
		/// </summary>
		public static bool AnyHolding(Vector3 point, GameObject owner = null)
		{
			foreach (var zone in all)
			{
				if (!zone || zone.ending) continue;
				if (owner && zone.Owner != owner) continue;
				if (zone.Contains(point)) return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first of the owner's live clouds covering the point, so with overlapping
		/// clouds the choice follows registration order.
		/// </summary>
		public static MistZone Holding(GameObject owner, Vector3 point)
		{
			foreach (var zone in all)
			{
				if (!zone || zone.ending) continue;
				if (zone.Owner != owner) continue;
				if (zone.Contains(point)) return zone;
			}
			return null;
		}

		private readonly List<Vector3> spots = new List<Vector3>();
		private readonly List<GameObject> visuals = new List<GameObject>();

		private void Awake()
		{
			controller = GetComponent<ProjectileController>();
		}

		private void Start()
		{
			all.Add(this);
			if (line)
			{
				LayLine();
			}
			else if (ZabuzaAssets.mistVisual)
			{
				visual = Piece(transform.position);
			}
			// A player has one cloud down at a time: a fresh cloud ends the
			// owner's older ones. Extra clouds take no part in this.
			if (NetworkServer.active && !extra)
			{
				// Iterates a copy, since End destroys the other zone and its OnDestroy removes it
				// from the list later.
				foreach (var other in all.ToArray())
				{
					if (!other || other == this) continue;
					// Zones without a controller or owner compare as null and end each other too.
					if (other.Owner != Owner) continue;
					if (other.extra) continue;
					other.End();
				}
			}
			Util.PlaySound(ZabuzaSounds.mist, gameObject);
		}

		private GameObject Piece(Vector3 at)
		{
			if (!ZabuzaAssets.mistVisual) return null;
			var puff = Instantiate(ZabuzaAssets.mistVisual, at, Quaternion.identity);
			puff.transform.localScale = Vector3.one * radius;
			if (line) Thin(puff, lineDensity);
			// Other players' clouds are sparser and fainter; a following cloud
			// is a little of both for its own player.
			if (!IsLocal(Owner)) Faint(puff);
			else if (follow) Faint(puff, followDensity, followAlpha);
			var view = puff.GetComponent<MistVisual>();
			if (view) view.Begin(radius);
			return puff;
		}

		private static void Thin(GameObject piece, float density)
		{
			foreach (var system in piece.GetComponentsInChildren<ParticleSystem>(true))
			{
				// Stopped and cleared first so the new rate and cap apply from a fresh start
				// rather than to particles already alive.
				system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
				var emission = system.emission;
				emission.rateOverTimeMultiplier *= density;
				var main = system.main;
				// Never drops below one particle, so a small system thinned twice (line then
				// faint) still emits.
				main.maxParticles = Mathf.Max(1, Mathf.RoundToInt(main.maxParticles * density));
				system.Play(false);
			}
		}

		private static void Faint(GameObject piece, float density = othersDensity, float alpha = othersAlpha)
		{
			Thin(piece, density);
			// A property block tints this renderer only; changing the shared material would fade
			// every puff using it.
			var block = new MaterialPropertyBlock();
			foreach (var rend in piece.GetComponentsInChildren<ParticleSystemRenderer>(true))
			{
				var material = rend.sharedMaterial;
				if (!material || !material.HasProperty(colorId)) continue;
				var color = material.GetColor(colorId);
				color.a *= alpha;
				rend.GetPropertyBlock(block);
				block.SetColor(colorId, color);
				rend.SetPropertyBlock(block);
			}
		}

		// True for an owner without a body, or one played on this machine.
		private static bool IsLocal(GameObject owner)
		{
			var body = owner ? owner.GetComponent<CharacterBody>() : null;
			if (!body) return true;
			foreach (var user in LocalUserManager.readOnlyLocalUsersList)
			{
				if (user != null && user.cachedBody == body) return true;
			}
			return false;
		}

		// Laid along the forward vector, stopping at the first wall in the way.
		private void LayLine()
		{
			var at = transform.position;
			var dir = transform.forward;
			float run = lineLength;
			if (Physics.Raycast(at, dir, out var hit, lineLength, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
			{
				// A wall closer than the minimum still gives a line of lineMinLength, so the line
				// can run past it by up to that much.
				run = Mathf.Max(lineMinLength, hit.distance);
			}
			// The trail starts a little behind the zone, along its flat heading.
			var back = new Vector3(dir.x, 0f, dir.z);
			// A zone facing straight up or down has no flat heading, so the trail falls back to
			// world forward.
			back = back.sqrMagnitude > 0.001f ? back.normalized : Vector3.forward;
			// Puffs stay a spacing apart, and the run's end gets one of its own.
			float step = Mathf.Max(1f, radius);
			var targets = new List<Vector3>();
			// With lineBehind 3 and radius 10, this adds one point 3 back; a zero lineBehind adds
			// none.
			for (float behind = lineBehind; behind > 0.01f; behind -= step)
			{
				targets.Add(at - back * behind);
			}
			for (float travelled = 0f; travelled < run + 0.01f; travelled += step)
			{
				targets.Add(at + dir * travelled);
			}
			// The run's end is added again even when the loop already reached it; the spacing test
			// below keeps a second puff from showing there.
			targets.Add(at + dir * run);
			// Every ground point joins the hide area, but a puff is only shown
			// where it lands almost a whole radius from the last one shown, so
			// overlapping puffs don't make a bright seam.
			Vector3? last = null;
			foreach (var target in targets)
			{
				// Each target is cast from one unit up, down 16; a target over a pit or void gets
				// no spot and no puff.
				if (!Physics.Raycast(target + Vector3.up, Vector3.down, out hit, 16f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
				spots.Add(hit.point);
				// Puffs are shown only about 0.97 radius apart or more (0.95 of the squared
				// radius); closer ground points still join the hide area.
				if (last.HasValue && (hit.point - last.Value).sqrMagnitude < radius * lineVisualGap * radius * lineVisualGap * 0.95f) continue;
				last = hit.point;
				var piece = Piece(hit.point);
				if (piece) visuals.Add(piece);
			}
		}

		private void FixedUpdate()
		{
			age += Time.fixedDeltaTime;
			var body = OwnerBody();
			if (follow && body)
			{
				transform.position = body.footPosition;
				FollowGround(body);
			}
			if (visual) visual.transform.position = transform.position;
			// Position following runs on every machine; only the server decides when the cloud
			// ends.
			if (!NetworkServer.active || ending) return;
			// A following cloud ignores duration and lasts as long as the Kijin buff; a lost body
			// ends it at once.
			bool gone = follow ? !body || !body.HasBuff(ZabuzaBuffs.kijinBuff) : age >= duration;
			if (gone) End();
		}

		private void FollowGround(CharacterBody body)
		{
			var motor = body.characterMotor;
			bool grounded = !motor || motor.isGrounded;
			// A body without a motor counts as always grounded.
			airborne = grounded ? 0f : airborne + Time.fixedDeltaTime;
			// Airborne too long, or too high above the ground, and the puff
			// fades out; landing lays a fresh one.
			if (!grounded
				&& (airborne >= airHideTime
					|| !Physics.Raycast(body.footPosition, Vector3.down, airHideHeight, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)))
			{
				if (visual)
				{
					FadeOut(visual);
					visual = null;
				}
				return;
			}
			if (grounded && !visual && !ending)
			{
				visual = Piece(transform.position);
			}
		}

		private CharacterBody OwnerBody()
		{
			var owner = Owner;
			return owner ? owner.GetComponent<CharacterBody>() : null;
		}

		public void End()
		{
			if (ending) return;
			ending = true;
			// End is one-shot; the ending flag also keeps lookups and the follow puff from
			// treating the zone as live before destruction lands.
			UnityEngine.Object.Destroy(gameObject);
		}

		private void OnDestroy()
		{
			all.Remove(this);
			FadeOut(visual);
			foreach (var v in visuals) FadeOut(v);
		}

		private static void FadeOut(GameObject piece)
		{
			if (!piece) return;
			// A puff with a MistVisual fades out on its own; anything else
			// just goes.
			var view = piece.GetComponent<MistVisual>();
			if (view) view.FadeOut();
			else UnityEngine.Object.Destroy(piece);
		}

		// The hide area: the one centre, or every ground point of a line.
		public bool Contains(Vector3 point)
		{
			if (!line) return Within(transform.position, point);
			foreach (var spot in spots)
			{
				if (Within(spot, point)) return true;
			}
			return false;
		}

		// Flat distance, within a band from a little below the centre to a
		// radius above it.
		private bool Within(Vector3 center, Vector3 point)
		{
			var delta = point - center;
			// The band runs from 2 units below the centre up to one radius above, so a point far
			// overhead of a puff is not covered.
			if (delta.y < -2f || delta.y > radius) return false;
			delta.y = 0f;
			return delta.sqrMagnitude <= radius * radius;
		}

		// Where the cloud actually is - the pieces along a line, the one
		// centre otherwise.
		public IEnumerable<Vector3> Spots()
		{
			if (!line)
			{
				yield return transform.position;
				yield break;
			}
			foreach (var spot in spots) yield return spot;
		}
	}
}
