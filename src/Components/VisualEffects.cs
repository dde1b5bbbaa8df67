using RoR2;
using RoR2.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
	public class KijinScreen : MonoBehaviour
	{
		private const float flashPeak = 0.95f;

		private const float flashTime = 0.9f;

		private const float rimRest = 0.12f;

		private const float rimFury = 0.32f;

		private const float rimEase = 4f;

		private const float breathRate = 1.1f;

		private static readonly Color red = new Color(0.75f, 0.02f, 0.02f);

		private static Texture2D vignette;

		public HUD hud;

		private RawImage image;

		private CharacterBody targetBody;

		private GameObject lastTarget;

		private bool wasActive;

		private float flash;

		private float rim;

		private void Update()
		{
			// Re-resolve the body only when the HUD's target changes; a new target resets flash
			// and rim so effects never carry over between bodies.
			var gameObject = (bool)hud ? hud.targetBodyObject : null;
			if (gameObject != lastTarget)
			{
				lastTarget = gameObject;
				targetBody = (bool)gameObject ? gameObject.GetComponent<CharacterBody>() : null;
				// Seeding wasActive from the current buff state stops a target switch onto a body
				// already in Kijin from firing the entry flash.
				wasActive = (bool)targetBody && targetBody.HasBuff(ZabuzaBuffs.kijinBuff);
				flash = 0f;
				rim = 0f;
			}
			// The effect counts as active only while the buff is present and the body is alive, so
			// a dead body fades out even if the buff lingers.
			var flag = (bool)targetBody && targetBody.HasBuff(ZabuzaBuffs.kijinBuff) && (bool)targetBody.healthComponent && targetBody.healthComponent.alive;
			if (flag && !wasActive)
			{
				flash = 1f;
			}
			wasActive = flag;
			// The flash decays linearly from 1 to 0 over flashTime, i.e. 0.9 s.
			flash = Mathf.Max(0f, flash - Time.deltaTime / flashTime);
			// Fury is normalised so a FuryBonus of 0.5 or more gives full strength; 0.25 gives
			// 0.5.
			var num = flag ? Mathf.Clamp01(Kijin.FuryBonus(targetBody) / 0.5f) : 0f;
			// Breathing factor swings between 0.64 and 1.0 about 1.1 times per second.
			var num2 = 0.82f + 0.18f * Mathf.Sin(Time.time * breathRate * 2f * (float)Math.PI);
			// Rim target runs from 0.12 to 0.32 as fury rises, scaled by the breath; at full fury
			// and breath peak it is 0.32.
			var target = flag ? Mathf.Lerp(0.12f, 0.32f, num) * num2 : 0f;
			// Frame-rate independent easing: each second closes about 98% of the gap (1 - e^-4).
			rim = Mathf.Lerp(rim, target, 1f - Mathf.Exp(-4f * Time.deltaTime));
			// Squaring the flash makes it fall off faster than linear; right at entry the alpha is
			// 0.95, above any rim value.
			var num3 = Mathf.Max(rim, 0.95f * flash * flash);
			// Below this alpha the image is disabled rather than drawn nearly invisible.
			if (num3 <= 0.005f)
			{
				if ((bool)image)
				{
					image.enabled = false;
				}
				return;
			}
			// The overlay is built lazily on first need; if the HUD container is not ready yet,
			// the attempt repeats on a later frame.
			if (!image && !Build())
			{
				return;
			}
			image.enabled = true;
			image.color = new Color(red.r, red.g, red.b, num3);
		}

		private bool Build()
		{
			var transform = (bool)hud && (bool)hud.mainContainer ? hud.mainContainer.transform : null;
			if (!transform)
			{
				return false;
			}
			var gameObject = new GameObject("ZabuzaKijinScreen", typeof(RectTransform));
			gameObject.layer = transform.gameObject.layer;
			var obj = (RectTransform)gameObject.transform;
			obj.SetParent(transform, false);
			obj.anchorMin = Vector2.zero;
			obj.anchorMax = Vector2.one;
			obj.offsetMin = Vector2.zero;
			obj.offsetMax = Vector2.zero;
			// First sibling draws the overlay behind the other HUD elements.
			obj.SetAsFirstSibling();
			// Ignoring layout keeps any layout group on the container from resizing the
			// full-screen stretch.
			gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			image = gameObject.AddComponent<RawImage>();
			image.texture = Vignette();
			// Not a raycast target, so the overlay never blocks clicks on the HUD.
			image.raycastTarget = false;
			image.enabled = false;
			return true;
		}

		/// <summary>
		/// Builds the vignette once and caches it for all instances; it is white, so the RawImage
		/// colour supplies the tint.
		/// </summary>
		private static Texture2D Vignette()
		{
			if ((bool)vignette)
			{
				return vignette;
			}
			var num = 256;
			var num2 = 144;
			var result = new Texture2D(num, num2, TextureFormat.RGBA32, mipChain: false);
			result.wrapMode = TextureWrapMode.Clamp;
			result.name = "texZabuzaKijinVignette";
			vignette = result;
			var array = new Color32[num * num2];
			for (var i = 0; i < num2; i++)
			{
				for (var j = 0; j < num; j++)
				{
					var num3 = ((float)j + 0.5f) / (float)num * 2f - 1f;
					var num4 = ((float)i + 0.5f) / (float)num2 * 2f - 1f;
					// A cubic superellipse distance gives a rounded-rectangle border instead of a
					// circle; the corners reach about 1.26.
					var num5 = Mathf.Pow(Mathf.Pow(Mathf.Abs(num3), 3f) + Mathf.Pow(Mathf.Abs(num4), 3f), 1f / 3f);
					// Transparent inside distance 0.6, fully opaque from 1.05 outward,
					// smoothstepped between.
					var num6 = Mathf.Clamp01((num5 - 0.6f) / 0.45f);
					num6 = num6 * num6 * (3f - 2f * num6);
					array[i * num + j] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, (byte)Mathf.RoundToInt(num6 * 255f));
				}
			}
			vignette.SetPixels32(array);
			// Pixel data is discarded from CPU memory after upload, so the texture cannot be
			// edited again.
			vignette.Apply(updateMipmaps: false, makeNoLongerReadable: true);
			return vignette;
		}
	}
	public class MistScreen : MonoBehaviour
	{
		private const float inside = 0.24f;

		private const float insideDemon = 0.1f;

		private const float easeIn = 3f;

		private const float easeOut = 2f;

		private const float breathRate = 0.35f;

		private static readonly Color haze = new Color(0.86f, 0.89f, 0.93f);

		private static Texture2D fog;

		public HUD hud;

		private RawImage image;

		private CharacterBody targetBody;

		private GameObject lastTarget;

		private float alpha;

		private void Update()
		{
			var gameObject = (bool)hud ? hud.targetBodyObject : null;
			if (gameObject != lastTarget)
			{
				lastTarget = gameObject;
				targetBody = (bool)gameObject ? gameObject.GetComponent<CharacterBody>() : null;
				alpha = 0f;
			}
			// Mist shows only while hidden with a MistHider present and the body alive; it is
			// thinner (0.1 vs 0.24) during Kijin.
			var num = (bool)targetBody && (bool)ZabuzaBuffs.hiddenBuff && targetBody.HasBuff(ZabuzaBuffs.hiddenBuff) && (bool)targetBody.GetComponent<MistHider>() && (bool)targetBody.healthComponent && targetBody.healthComponent.alive ? (targetBody.HasBuff(ZabuzaBuffs.kijinBuff) ? 0.1f : 0.24f) : 0f;
			num *= 0.88f + 0.12f * Mathf.Sin(Time.time * 0.35f * 2f * (float)Math.PI);
			// Fades in faster (rate 3) than out (rate 2).
			alpha = Mathf.Lerp(alpha, num, 1f - Mathf.Exp((0f - ((num > alpha) ? 3f : 2f)) * Time.deltaTime));
			if (alpha <= 0.005f)
			{
				if ((bool)image)
				{
					image.enabled = false;
				}
			}
			else
			{
				if (!image && !Build())
				{
					return;
				}
				image.enabled = true;
				image.color = new Color(haze.r, haze.g, haze.b, alpha);
			}
		}

		private bool Build()
		{
			var transform = (bool)hud && (bool)hud.mainContainer ? hud.mainContainer.transform : null;
			if (!transform)
			{
				return false;
			}
			var gameObject = new GameObject("ZabuzaMistScreen", typeof(RectTransform));
			gameObject.layer = transform.gameObject.layer;
			var obj = (RectTransform)gameObject.transform;
			obj.SetParent(transform, false);
			obj.anchorMin = Vector2.zero;
			obj.anchorMax = Vector2.one;
			obj.offsetMin = Vector2.zero;
			obj.offsetMax = Vector2.zero;
			obj.SetAsFirstSibling();
			gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			image = gameObject.AddComponent<RawImage>();
			image.texture = Fog();
			image.raycastTarget = false;
			image.enabled = false;
			return true;
		}

		private static Texture2D Fog()
		{
			if ((bool)fog)
			{
				return fog;
			}
			// A fixed seed makes the fog pattern identical on every run.
			var random = new System.Random(5);
			var lattice = new float[17, 17];
			for (var i = 0; i < 17; i++)
			{
				for (var j = 0; j < 17; j++)
				{
					lattice[i, j] = (float)random.NextDouble();
				}
			}
			float Noise(float x, float y)
			{
				// Cells are clamped to 0..15 so the +1 neighbour stays inside the 17x17 lattice;
				// inputs stay within 0..15 here.
				var num7 = Mathf.Clamp((int)x, 0, 15);
				var num8 = Mathf.Clamp((int)y, 0, 15);
				var t = x - (float)num7;
				var t2 = y - (float)num8;
				t = t * t * (3f - 2f * t);
				t2 = t2 * t2 * (3f - 2f * t2);
				return Mathf.Lerp(Mathf.Lerp(lattice[num7, num8], lattice[num7 + 1, num8], t), Mathf.Lerp(lattice[num7, num8 + 1], lattice[num7 + 1, num8 + 1], t), t2);
			}
			var num2 = 256;
			var num3 = 144;
			var result = new Texture2D(num2, num3, TextureFormat.RGBA32, mipChain: false);
			result.wrapMode = TextureWrapMode.Clamp;
			result.name = "texZabuzaMistScreen";
			fog = result;
			var array = new Color32[num2 * num3];
			for (var k = 0; k < num3; k++)
			{
				for (var l = 0; l < num2; l++)
				{
					var num4 = ((float)l + 0.5f) / (float)num2 * 2f - 1f;
					var num5 = ((float)k + 0.5f) / (float)num3 * 2f - 1f;
					// Exponent 2.5 with the y stretch gives a softer, slightly taller-weighted
					// border than the Kijin vignette.
					var num6 = Mathf.Pow(Mathf.Pow(Mathf.Abs(num4), 2.5f) + Mathf.Pow(Mathf.Abs(num5 * 1.15f), 2.5f), 0.4f);
					var num7 = 0.6f * Noise((num4 + 1f) * 4f, (num5 + 1f) * 2.5f) + 0.4f * Noise((num4 + 1f) * 7.5f, (num5 + 1f) * 5f);
					var num8 = Mathf.Clamp01((num6 - 0.45f + 0.25f * (num7 - 0.5f)) / 0.75f);
					num8 = num8 * num8 * (3f - 2f * num8);
					// Alpha is scaled from 1.0 at the first row to 0.55 at the last.
					var num9 = Mathf.Lerp(1f, 0.55f, ((float)k + 0.5f) / (float)num3);
					var a = Mathf.Clamp01(0.3f + 0.7f * num8) * (0.75f + 0.25f * num7) * num9;
					array[k * num2 + l] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, (byte)Mathf.RoundToInt(a * 255f));
				}
			}
			fog.SetPixels32(array);
			fog.Apply(updateMipmaps: false, makeNoLongerReadable: true);
			return fog;
		}
	}
}
