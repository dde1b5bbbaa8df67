using UnityEngine;
using RoR2;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
	// === The stacks show on the blade ===
	//
	// The sword's material is copied per instance, so only his blade picks up
	// the tint, and it reddens and glows as the iron buff stacks up, reaching
	// full strength at thirty stacks.
	public class BladeBlood : MonoBehaviour
	{
		private RoR2.CharacterModel model;
		private Material blade;
		private Color baseColor = Color.white;
		private int shown = -1;

		private void Start()
		{
			model = GetComponent<RoR2.CharacterModel>();
			if (!model || model.baseRendererInfos == null) return;
			for (int i = 0; i < model.baseRendererInfos.Length; i++)
			{
				var rend = model.baseRendererInfos[i].renderer;
				if (!rend || rend.name != "ZabuzaSword") continue;
				if (!model.baseRendererInfos[i].defaultMaterial) continue;
				// Replacing the renderer info's default material with a copy keeps the tint from
				// reaching other bodies sharing the original.
				blade = new Material(model.baseRendererInfos[i].defaultMaterial);
				model.baseRendererInfos[i].defaultMaterial = blade;
				if (blade.HasProperty("_Color")) baseColor = blade.GetColor("_Color");
			}
		}

		// The copy is his alone, so it goes with him.
		private void OnDestroy()
		{
			if (blade) Destroy(blade);
		}

		private void Update()
		{
			var body = model ? model.body : null;
			if (!blade || !body) return;
			int count = body.GetBuffCount(ZabuzaBuffs.ironBuff);
			// Material colours are set only when the stack count changes.
			if (count == shown) return;
			shown = count;
			// At 15 stacks heat is 0.5, so the colour is 42.5 percent of the way to red and
			// emission is 0.7 times the base emission colour.
			float heat = Mathf.Clamp01(count / (float)ZabuzaStaticValues.ironFullRed);
			if (blade.HasProperty("_Color"))
			{
				blade.SetColor("_Color", Color.Lerp(baseColor, new Color(1f, 0.32f, 0.30f), heat * 0.85f));
			}
			if (blade.HasProperty("_EmColor"))
			{
				// The emission rides along with the tint.
				blade.SetColor("_EmColor", new Color(0.9f, 0.08f, 0.05f) * (heat * 1.4f));
			}
		}
	}
}
