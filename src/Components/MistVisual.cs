using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
	// === A puff grows in and fades out as a whole ===
	//
	// The whole puff is scaled rather than each particle, so everything in it
	// opens together. Growth eases out, 1 - (1 - t) ^ 2, from a fraction of
	// full size up to full size, and then rests there.
	public class MistVisual : MonoBehaviour
	{
		private const float growTime = 0.6f;
		private const float fadeTime = 1.2f;

		// The size the puff opens at, as a fraction of its full size.
		private const float startScale = 0.3f;

		private float age;
		private Vector3 fullScale;

		// The size the puff grows to, once Begin has set one; its current
		// scale otherwise.
		public float Radius
		{
			// Reads only the x scale, so puffs are assumed uniformly scaled.
			get { return fullScale.x > 0f ? fullScale.x : transform.lossyScale.x; }
		}

		public void Begin(float radius)
		{
			fullScale = Vector3.one * radius;
			transform.localScale = fullScale * startScale;
		}

		// The emission stops and the particles' remaining lifetimes carry the
		// rest of it out, while the puff swells a little.
		private float fading = -1f;

		public void FadeOut()
		{
			if (fading >= 0f) return;
			fading = 0f;
			foreach (var system in GetComponentsInChildren<ParticleSystem>())
			{
				system.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
			// The object is removed 3.7 seconds after the fade starts whatever particles remain,
			// well after the 1.2 second swell ends.
			Destroy(gameObject, 3.7f);
		}

		private void Update()
		{
			age += Time.deltaTime;
			float t = Mathf.Clamp01(age / growTime);
			float scale = Mathf.Lerp(startScale, 1f, 1f - (1f - t) * (1f - t));
			if (fading >= 0f)
			{
				fading += Time.deltaTime;
				// At the end of the fade the puff is 15 percent larger than full size.
				scale *= 1f + 0.15f * Mathf.Clamp01(fading / fadeTime);
			}
			// A visual spawned without Begin keeps its own scale.
			if (fullScale != Vector3.zero) transform.localScale = fullScale * scale;
		}
	}
}
