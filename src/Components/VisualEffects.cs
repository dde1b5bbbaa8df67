/*
 * Draws two full-screen HUD tints for the body the HUD follows: a red vignette that flashes and
 * then pulses while that body has the kijin buff, and a pale fog while it has the hidden buff and
 * a MistHider. Each component polls its target every frame and eases one alpha toward a goal. It
 * builds its RawImage overlay the first time that alpha is visible, retrying each frame until the
 * HUD's main container exists. Both textures are generated once and shared through static fields.
 * They are white, so the image colour alone sets hue and opacity.
 */
using RoR2;
using RoR2.UI;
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
			var targetObject = hud ? hud.targetBodyObject : null;
			// When the HUD switches bodies, all easing state is dropped. wasActive takes the new
			// body's current buff state, so spectating someone already in kijin does not trigger
			// the entry flash.
			if (targetObject != lastTarget)
			{
				lastTarget = targetObject;
				targetBody = targetObject ? targetObject.GetComponent<CharacterBody>() : null;
				wasActive = targetBody && targetBody.HasBuff(ZabuzaBuffs.kijinBuff);
				flash = 0f;
				rim = 0f;
			}
			var active = targetBody && targetBody.HasBuff(ZabuzaBuffs.kijinBuff) && targetBody.healthComponent && targetBody.healthComponent.alive;
			// Flash fires only on the rising edge of the buff and decays linearly over flashTime.
			// It is squared below, so after 0.45 s flash is 0.5 and adds 0.95 × 0.25 ≈ 0.24 alpha.
			if (active && !wasActive)
			{
				flash = 1f;
			}
			wasActive = active;
			flash = Mathf.Max(0f, flash - Time.deltaTime / flashTime);
			// Fury moves the rim goal between rimRest and rimFury; half of furyMax gives 0.22
			// before the breathing multiplier, which swings between 0.64 and 1.0.
			var fury = active ? Mathf.Clamp01(Kijin.FuryBonus(targetBody) / Kijin.furyMax) : 0f;
			var breath = 0.82f + 0.18f * Mathf.Sin(Time.time * breathRate * 2f * Mathf.PI);
			var target = active ? Mathf.Lerp(rimRest, rimFury, fury) * breath : 0f;
			// Frame-rate independent easing: at 60 fps each frame closes about 6.5% of the gap,
			// and at 30 fps about 12.5%.
			rim = Mathf.Lerp(rim, target, 1f - Mathf.Exp(-rimEase * Time.deltaTime));
			var alpha = Mathf.Max(rim, flashPeak * flash * flash);
			// Below this threshold the overlay is hidden rather than drawn nearly transparent, and
			// nothing is built yet.
			if (alpha <= 0.005f)
			{
				if (image)
				{
					image.enabled = false;
				}
				return;
			}
			// Build fails while the HUD or its main container is missing; this frame is skipped
			// and the next visible frame tries again.
			if (!image && !Build())
			{
				return;
			}
			image.enabled = true;
			image.color = new Color(red.r, red.g, red.b, alpha);
		}

		private bool Build()
		{
			var container = hud && hud.mainContainer ? hud.mainContainer.transform : null;
			if (!container)
			{
				return false;
			}
			var overlay = new GameObject("ZabuzaKijinScreen", typeof(RectTransform));
			overlay.layer = container.gameObject.layer;
			var rect = (RectTransform)overlay.transform;
			rect.SetParent(container, false);
			// The overlay stretches over the whole container and becomes the first sibling, so it
			// renders behind the rest of the HUD. ignoreLayout keeps layout groups from moving it,
			// and with raycastTarget off, clicks pass through.
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = Vector2.zero;
			rect.offsetMax = Vector2.zero;
			rect.SetAsFirstSibling();
			overlay.AddComponent<LayoutElement>().ignoreLayout = true;
			image = overlay.AddComponent<RawImage>();
			image.texture = Vignette();
			image.raycastTarget = false;
			image.enabled = false;
			return true;
		}

		private static Texture2D Vignette()
		{
			if (vignette)
			{
				return vignette;
			}
			var width = 256;
			var height = 144;
			vignette = new Texture2D(width, height, TextureFormat.RGBA32, mipChain: false);
			vignette.wrapMode = TextureWrapMode.Clamp;
			vignette.name = "texZabuzaKijinVignette";
			var pixels = new Color32[width * height];
			for (var i = 0; i < height; i++)
			{
				for (var j = 0; j < width; j++)
				{
					var x = (j + 0.5f) / width * 2f - 1f;
					var y = (i + 0.5f) / height * 2f - 1f;
					// Superellipse distance with exponent 3: 0 at the centre, 1 at the middle of
					// each side, and about 1.26 in the corners.
					var distance = Mathf.Pow(Mathf.Pow(Mathf.Abs(x), 3f) + Mathf.Pow(Mathf.Abs(y), 3f), 1f / 3f);
					// Fully transparent inside 0.6, then a smoothstep ramp to opaque at 1.05. At
					// mid-side, (1 − 0.6) / 0.45 ≈ 0.89 smooths to about 0.97, which is alpha 246.
					var edge = Mathf.Clamp01((distance - 0.6f) / 0.45f);
					edge = edge * edge * (3f - 2f * edge);
					pixels[i * width + j] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, (byte)Mathf.RoundToInt(edge * 255f));
				}
			}
			vignette.SetPixels32(pixels);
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
			var targetObject = hud ? hud.targetBodyObject : null;
			if (targetObject != lastTarget)
			{
				lastTarget = targetObject;
				targetBody = targetObject ? targetObject.GetComponent<CharacterBody>() : null;
				alpha = 0f;
			}
			// Fog shows only while the body has the hidden buff, carries a MistHider and is alive;
			// under kijin the goal drops from 0.24 to 0.1.
			var target = targetBody && ZabuzaBuffs.hiddenBuff && targetBody.HasBuff(ZabuzaBuffs.hiddenBuff) && targetBody.GetComponent<MistHider>() && targetBody.healthComponent && targetBody.healthComponent.alive ? (targetBody.HasBuff(ZabuzaBuffs.kijinBuff) ? insideDemon : inside) : 0f;
			target *= 0.88f + 0.12f * Mathf.Sin(Time.time * breathRate * 2f * Mathf.PI);
			// Rising uses rate 3 and falling uses rate 2, so the fog rolls in faster than it
			// clears. Only alpha resets on a target switch; there is no entry flash here.
			alpha = Mathf.Lerp(alpha, target, 1f - Mathf.Exp(-(target > alpha ? easeIn : easeOut) * Time.deltaTime));
			if (alpha <= 0.005f)
			{
				if (image)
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
			var container = hud && hud.mainContainer ? hud.mainContainer.transform : null;
			if (!container)
			{
				return false;
			}
			var overlay = new GameObject("ZabuzaMistScreen", typeof(RectTransform));
			overlay.layer = container.gameObject.layer;
			var rect = (RectTransform)overlay.transform;
			rect.SetParent(container, false);
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = Vector2.zero;
			rect.offsetMax = Vector2.zero;
			rect.SetAsFirstSibling();
			overlay.AddComponent<LayoutElement>().ignoreLayout = true;
			image = overlay.AddComponent<RawImage>();
			image.texture = Fog();
			image.raycastTarget = false;
			image.enabled = false;
			return true;
		}

		private static Texture2D Fog()
		{
			if (fog)
			{
				return fog;
			}
			// The fixed seed makes the fog pattern the same every session.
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
				// Cells are clamped to 0–15 so the +1 neighbour stays inside the 17 × 17 lattice.
				// Callers pass at most about 15 horizontally and 10 vertically.
				var cellX = Mathf.Clamp((int)x, 0, 15);
				var cellY = Mathf.Clamp((int)y, 0, 15);
				var tx = x - cellX;
				var ty = y - cellY;
				tx = tx * tx * (3f - 2f * tx);
				ty = ty * ty * (3f - 2f * ty);
				return Mathf.Lerp(Mathf.Lerp(lattice[cellX, cellY], lattice[cellX + 1, cellY], tx), Mathf.Lerp(lattice[cellX, cellY + 1], lattice[cellX + 1, cellY + 1], tx), ty);
			}
			var width = 256;
			var height = 144;
			fog = new Texture2D(width, height, TextureFormat.RGBA32, mipChain: false);
			fog.wrapMode = TextureWrapMode.Clamp;
			fog.name = "texZabuzaMistScreen";
			var pixels = new Color32[width * height];
			for (var k = 0; k < height; k++)
			{
				for (var l = 0; l < width; l++)
				{
					var u = (l + 0.5f) / width * 2f - 1f;
					var v = (k + 0.5f) / height * 2f - 1f;
					var distance = Mathf.Pow(Mathf.Pow(Mathf.Abs(u), 2.5f) + Mathf.Pow(Mathf.Abs(v * 1.15f), 2.5f), 0.4f);
					// Two noise octaves, weighted 0.6 coarse and 0.4 fine, wobble the clear edge
					// by up to ±0.125 and vary density.
					var noise = 0.6f * Noise((u + 1f) * 4f, (v + 1f) * 2.5f) + 0.4f * Noise((u + 1f) * 7.5f, (v + 1f) * 5f);
					var edge = Mathf.Clamp01((distance - 0.45f + 0.25f * (noise - 0.5f)) / 0.75f);
					edge = edge * edge * (3f - 2f * edge);
					// Texture rows start at the bottom, so row 0 gets full density and the top row
					// gets 55%.
					var fade = Mathf.Lerp(1f, 0.55f, (k + 0.5f) / height);
					// The 0.3 floor keeps haze over the whole screen. At the bottom centre with
					// noise 0.5, alpha is 0.3 × 0.875 ≈ 0.26, about 67 of 255.
					var a = Mathf.Clamp01(0.3f + 0.7f * edge) * (0.75f + 0.25f * noise) * fade;
					pixels[k * width + l] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, (byte)Mathf.RoundToInt(a * 255f));
				}
			}
			fog.SetPixels32(pixels);
			fog.Apply(updateMipmaps: false, makeNoLongerReadable: true);
			return fog;
		}
	}
}
