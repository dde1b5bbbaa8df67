// Stand-in for the game's HUD and menus as plain objects: the HUD (its Awake through MMHOOK's On.RoR2.UI.HUD hook
// chain) follows its local user's body and points its four skill icons at the body's skills; each icon keeps its
// picture, stock, cooldown and ready panel up to date. Also the character-select mannequin slot, the soundbank
// loader and the audio defs.
using System;
using RoR2.Skills;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        public GameObject mainContainer;
        public SkillIcon[] skillIcons = Array.Empty<SkillIcon>();
        public LocalUser localUserViewer;

        public GameObject targetBodyObject { get; private set; }

        private void Awake()
        {
            global::On.RoR2.UI.HUD.CallAwake(self => { }, this);
        }

        private void Update()
        {
            CharacterBody body = localUserViewer?.cachedBody;
            targetBodyObject = body ? body.gameObject : null;
            SkillLocator skills = body ? body.skillLocator : null;
            foreach (SkillIcon icon in skillIcons)
            {
                if (icon)
                {
                    icon.targetSkill = skills ? skills.GetSkill(icon.targetSkillSlot) : null;
                }
            }
        }
    }

    public class SkillIcon : MonoBehaviour
    {
        public SkillSlot targetSkillSlot;
        public GenericSkill targetSkill;
        public Image iconImage;
        public RawImage cooldownRemapPanel;
        public TextMeshProUGUI cooldownText;
        public TextMeshProUGUI stockText;
        public GameObject isReadyPanelObject;
        public GameObject flashPanelObject;
        public TooltipProvider tooltipProvider;

        private bool wasReady;

        private void Update()
        {
            if (!targetSkill)
            {
                if (iconImage)
                {
                    iconImage.enabled = false;
                }
                return;
            }
            SkillDef def = targetSkill.skillDef;
            bool ready = targetSkill.IsReady();
            if (iconImage)
            {
                iconImage.enabled = true;
                iconImage.sprite = def ? def.icon : null;
            }
            if (stockText)
            {
                stockText.text = targetSkill.maxStock > 1 ? targetSkill.stock.ToString() : "";
            }
            if (cooldownText)
            {
                cooldownText.text = ready || targetSkill.cooldownRemaining <= 0f ? "" : Mathf.CeilToInt(targetSkill.cooldownRemaining).ToString();
            }
            if (cooldownRemapPanel)
            {
                float interval = Mathf.Max(0.01f, targetSkill.CalculateFinalRechargeInterval());
                cooldownRemapPanel.enabled = !ready;
                cooldownRemapPanel.color = new Color(1f, 1f, 1f, ready ? 1f : Mathf.Clamp01(1f - targetSkill.cooldownRemaining / interval));
            }
            if (isReadyPanelObject)
            {
                isReadyPanelObject.SetActive(ready);
            }
            if (flashPanelObject)
            {
                // The flash shows for the frame the skill comes back.
                flashPanelObject.SetActive(ready && !wasReady);
            }
            wasReady = ready;
            if (tooltipProvider && def)
            {
                tooltipProvider.titleToken = def.skillNameToken;
                tooltipProvider.bodyToken = def.skillDescriptionToken;
            }
        }
    }

    public class TooltipProvider : MonoBehaviour
    {
        public string titleToken = "";
        public string bodyToken = "";
        public Color titleColor = Color.clear;
        public string overrideBodyText = "";
    }

    // Marks the text that shows a key binding; the host has no rebinding, so the text is written when the HUD is made.
    public class InputBindingDisplayController : MonoBehaviour
    {
    }

    public class MPEventSystem : EventSystem
    {
    }
}

namespace RoR2.SurvivorMannequins
{
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }
}

namespace RoR2.WwiseUtils
{
    // The host has no sound engine: the bank names are kept, nothing is loaded.
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings = Array.Empty<string>();
    }
}

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex
    {
        Invalid = -1
    }

    public class LoopSoundDef : ScriptableObject
    {
    }
}
