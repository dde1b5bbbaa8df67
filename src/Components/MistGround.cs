using System.Collections.Generic;
using UnityEngine;
using RoR2;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
	// === The puff's layers follow the ground ===
	//
	// The ground under the puff is sampled on a small grid by raycasts, and
	// every particle of every layer is set to the sampled height where it is,
	// plus its layer's lift. Particles over a rise too high or a drop too deep
	// from the ground under the centre are removed, and the flat ground layer
	// lies along the slope, each particle turning slowly about its normal.
	[RequireComponent(typeof(MistVisual))]
	public class MistGround : MonoBehaviour
	{
		/// <summary>
		/// Seven samples a side put the centre on index 3; Height relies on this when it clamps to
		/// 5.999 so ix + 1 stays within 6.
		/// </summary>
		private const int grid = 7;
		// How many radii the grid reaches out from the centre.
		private const float reach = 1.15f;
		// How far above the puff the raycasts start.
		private const float lookFrom = 3f;
		// How far the puff moves before the ground is sampled again.
		private const float resampleMove = 1f;
		private const float maxRise = 2.5f;
		private const float maxDrop = 5f;

		// The child particle systems by name, their lift above the ground and
		// whether they lie flat along it.
		private static readonly (string name, float lift, bool flat)[] parts =
		{
			("Ground", 0.05f, true),
			("Banks", 0.4f, false),
			("Air", -1f, false),
			("Wind", 0.15f, false),
			("Curls", 0.1f, false),
			("Haze", 0f, false),
		};

		private struct Layer
		{
			public ParticleSystem system;
			public float lift;
			public bool flat;
			public ParticleSystem.Particle[] particles;
			// The height offset each particle was given last frame, by seed,
			// so only the change is applied.
			public Dictionary<uint, float> moved;
			public Dictionary<uint, float> next;
		}

		private readonly List<Layer> layers = new List<Layer>();
		private readonly float[,] heights = new float[grid, grid];

		private MistVisual look;
		private Vector3 sampledAt;
		private float step;
		private bool sampled;

		private void Start()
		{
			look = GetComponent<MistVisual>();
			foreach (var part in parts)
			{
				var child = transform.Find(part.name);
				var system = child ? child.GetComponent<ParticleSystem>() : null;
				if (!system) continue;
				layers.Add(new Layer
				{
					system = system,
					lift = part.lift,
					flat = part.flat,
					particles = new ParticleSystem.Particle[system.main.maxParticles],
					moved = new Dictionary<uint, float>(),
					next = new Dictionary<uint, float>(),
				});
			}
		}

		private void Sample()
		{
			sampled = true;
			sampledAt = transform.position;
			float size = look ? look.Radius : transform.lossyScale.x;
			// For a radius 10 puff, step is 2 * 1.15 * 10 / 6, about 3.83, so the grid spans about
			// 23 units; steps never go below 0.5.
			step = Mathf.Max(0.5f, 2f * reach * size / (grid - 1));
			float half = step * (grid - 1) * 0.5f;
			// Rays start lookFrom plus 0.4 radius above the centre and reach radius + 3 + 6, so
			// ground well below the centre is still found.
			float depth = size + lookFrom + 6f;
			for (int x = 0; x < grid; x++)
			{
				for (int z = 0; z < grid; z++)
				{
					var from = sampledAt + new Vector3(x * step - half, lookFrom + size * 0.4f, z * step - half);
					heights[x, z] = Physics.Raycast(from, Vector3.down, out var hit, depth, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
						? hit.point.y - sampledAt.y
						: float.NaN;
				}
			}
			// A miss takes the average of its sampled neighbours, so the known
			// ground spreads into the gaps pass by pass.
			for (int pass = 0; pass < grid; pass++)
			{
				bool missing = false;
				for (int x = 0; x < grid; x++)
				{
					for (int z = 0; z < grid; z++)
					{
						if (!float.IsNaN(heights[x, z])) continue;
						float sum = 0f;
						int count = 0;
						for (int dx = -1; dx <= 1; dx++)
						{
							for (int dz = -1; dz <= 1; dz++)
							{
								int nx = x + dx;
								int nz = z + dz;
								if (nx < 0 || nz < 0 || nx >= grid || nz >= grid) continue;
								if (float.IsNaN(heights[nx, nz])) continue;
								sum += heights[nx, nz];
								count++;
							}
						}
						// Fills write into the grid during the pass, so a cell filled early can
						// feed its neighbours in the same pass.
						if (count > 0) heights[x, z] = sum / count;
						else missing = true;
					}
				}
				if (!missing) break;
			}
			// Whatever is still unknown is level with the centre.
			for (int x = 0; x < grid; x++)
			{
				for (int z = 0; z < grid; z++)
				{
					if (float.IsNaN(heights[x, z])) heights[x, z] = 0f;
				}
			}
		}

		// The sampled ground height at a world point, relative to where it was
		// sampled from, interpolated between the grid's samples.
		private float Height(float x, float z)
		{
			float half = step * (grid - 1) * 0.5f;
			float gx = Mathf.Clamp((x - sampledAt.x + half) / step, 0f, 5.999f);
			float gz = Mathf.Clamp((z - sampledAt.z + half) / step, 0f, 5.999f);
			int ix = (int)gx;
			int iz = (int)gz;
			float fx = gx - ix;
			float fz = gz - iz;
			return Mathf.Lerp(
				Mathf.Lerp(heights[ix, iz], heights[ix + 1, iz], fx),
				Mathf.Lerp(heights[ix, iz + 1], heights[ix + 1, iz + 1], fx),
				fz);
		}

		private Vector3 Normal(float x, float z)
		{
			float half = step * 0.5f;
			float dx = Height(x + half, z) - Height(x - half, z);
			float dz = Height(x, z + half) - Height(x, z - half);
			// Central differences over one grid step; a flat grid gives straight up.
			return new Vector3(-dx, 2f * half, -dz).normalized;
		}

		private void LateUpdate()
		{
			if (layers.Count == 0) return;
			if (!sampled || (transform.position - sampledAt).sqrMagnitude > resampleMove * resampleMove)
			{
				Sample();
			}
			float ground = sampledAt.y;
			// The ground under the puff's centre, the reference for the rise and drop limits.
			float beneath = Height(transform.position.x, transform.position.z);
			for (int i = 0; i < layers.Count; i++)
			{
				var layer = layers[i];
				var system = layer.system;
				if (!system) continue;
				int live = system.GetParticles(layer.particles);
				layer.next.Clear();
				// Particles simulated in local space are moved in the emitter's
				// space; world space needs no conversion.
				var parent = system.main.simulationSpace == ParticleSystemSimulationSpace.World ? null : system.transform;
				for (int p = 0; p < live; p++)
				{
					var particle = layer.particles[p];
					var where = parent ? parent.TransformPoint(particle.position) : particle.position;
					float heightHere = Height(where.x, where.z);
					// The ground height under this particle, relative to the puff's current height
					// rather than to where it was sampled.
					float onGround = heightHere + ground - transform.position.y;
					float rise = heightHere - beneath;
					// A particle over ground 2.5 higher or 5 lower than under the centre is killed
					// by a negative lifetime.
					if (rise > maxRise || rise < -maxDrop)
					{
						particle.remainingLifetime = -1f;
						layer.particles[p] = particle;
						continue;
					}
					float offset = onGround + layer.lift;
					// Only the change since last frame is added, so the lift is not applied again
					// each frame; a new seed starts from zero.
					layer.moved.TryGetValue(particle.randomSeed, out float before);
					where.y += offset - before;
					layer.next[particle.randomSeed] = offset;
					particle.position = parent ? parent.InverseTransformPoint(where) : where;
					if (layer.flat)
					{
						// Each particle gets its own starting angle and turns
						// one way or the other as it ages.
						float spin = (particle.randomSeed % 360u)
							+ (particle.startLifetime - particle.remainingLifetime) * ((particle.randomSeed & 1u) == 0u ? 3f : -3f);
						var rotation = Quaternion.FromToRotation(Vector3.up, Normal(where.x, where.z)) * Quaternion.Euler(0f, spin, 0f);
						if (parent) rotation = Quaternion.Inverse(parent.rotation) * rotation;
						particle.rotation3D = rotation.eulerAngles;
					}
					layer.particles[p] = particle;
				}
				var moved = layer.moved;
				// The two dictionaries are swapped so seeds of particles that died drop out
				// without allocating.
				layer.moved = layer.next;
				layer.next = moved;
				layers[i] = layer;
				if (live > 0)
				{
					system.SetParticles(layer.particles, live);
				}
			}
		}
	}
}
