/*
 * Draws one extra skill slot on the game HUD for the Kijin skill by cloning the fourth skill icon
 * and placing the clone above the row of icons. Init hooks HUD.Awake so that every HUD gets this
 * component plus two screen components. Each Update follows the HUD's current target body and
 * hides the slot when that body has no Kijin skill. Otherwise it builds the slot once the icon
 * panel exists and repositions it every frame. It then drives the picture tint, ready and flash
 * panels, cooldown sweep, countdown text, key label and tooltip from the skill and the kijin buff.
 * Build and Place return false to mean that they should be retried next frame.
 */
using RoR2;
using RoR2.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public class KijinHud : MonoBehaviour
    {
        /// <summary>
        /// Gap between the top of the icon row and the slot, as a fraction of the tallest icon's
        /// height.
        /// </summary>
        private const float slotGap = 0.75f;

        private static readonly Color unusableColor = new Color(0.45f, 0.45f, 0.45f);
        private static readonly Color activeColor = new Color(1f, 0.55f, 0.5f);

        /// <summary>
        /// Gives the icon picture's bottom-left and top-right corners in the parent's local space.
        /// Falls back to the icon's own rect when it has no image, and reuses the corners buffer
        /// instead of allocating.
        /// </summary>
        private void PictureBounds(SkillIcon icon, Transform parent,
            out Vector3 bottomLeft, out Vector3 topRight)
        {
            RectTransform art = icon.iconImage
                ? icon.iconImage.rectTransform : (RectTransform)icon.transform;
            art.GetWorldCorners(corners);
            bottomLeft = parent.InverseTransformPoint(corners[0]);
            topRight = parent.InverseTransformPoint(corners[2]);
        }

        private readonly Vector3[] corners = new Vector3[4];

        private HUD hud;
        private Transform panel;
        private bool built;

        private GameObject lastTarget;
        private CharacterBody targetBody;
        private RectTransform root;                 // the slot, alone on its panel

        private SkillIcon source;
        private Image picture;
        private RawImage sweep;
        private TextMeshProUGUI cooldownText;
        private TextMeshProUGUI keyText;
        private GameObject readyPanel;
        private GameObject flashPanel;
        private TooltipProvider tooltip;
        private bool wasUsable;
        /// <summary>
        /// False until the first frame after a target change, so wasUsable is seeded there rather
        /// than compared.
        /// </summary>
        private bool primed;
        /// <summary>
        /// Last key label written, so the text component is only touched when the label actually
        /// changes.
        /// </summary>
        private string key;

        public static void Init()
        {
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                // The hud field is set after AddComponent returns, so it is not yet assigned while
                // the added components run their own Awake.
                self.gameObject.AddComponent<KijinHud>().hud = self;
                self.gameObject.AddComponent<KijinScreen>().hud = self;
                self.gameObject.AddComponent<MistScreen>().hud = self;
            };
        }

        private void Update()
        {
            GameObject target = hud ? hud.targetBodyObject : null;
            // A new spectated or controlled body resets the cached body and the flash priming.
            if (target != lastTarget)
            {
                lastTarget = target;
                targetBody = target ? target.GetComponent<CharacterBody>() : null;
                primed = false;
            }
            // SkillOf returns null for a null target body, which hides the slot.
            GenericSkill mine = KijinController.SkillOf(targetBody);
            if (!mine)
            {
                if (root)
                {
                    root.gameObject.SetActive(false);
                }
                return;
            }
            if (!built && !Build())
            {
                return; // no finished panel yet; try next frame
            }
            root.gameObject.SetActive(true);
            if (!Place())
            {
                return; // no finished square bounds yet; try next frame
            }

            bool ready = mine.IsReady();
            bool holding = targetBody.HasBuff(ZabuzaBuffs.kijinBuff);
            bool usable = ready && !holding;
            // A fresh viewpoint does not pop when its cooldown happens to be done.
            if (!primed)
            {
                primed = true;
                wasUsable = usable;
            }
            // The flash and refresh sound fire only on the change from unusable to usable, for
            // example when the cooldown ends or the buff drops while the skill is ready.
            if (usable && !wasUsable)
            {
                if (flashPanel)
                {
                    flashPanel.SetActive(true);
                }
                Util.PlaySound("Play_UI_cooldownRefresh", RoR2Application.instance.gameObject);
            }
            wasUsable = usable;
            SetKey(KijinController.KeyText() + KijinMastery.HudSuffix(targetBody));
            if (tooltip)
            {
                tooltip.overrideBodyText = KijinMastery.Tooltip(targetBody);
            }
            picture.enabled = true;
            picture.sprite = KijinController.icon;
            // The red tint shows while the buff is on, white shows when the skill is ready and
            // free, and grey shows otherwise.
            picture.color = holding ? activeColor : usable ? Color.white : unusableColor;
            if (readyPanel)
            {
                readyPanel.SetActive(usable);
            }
            // Clamped so that a zero interval cannot divide by zero. For example, an interval of
            // 10 with 4 seconds remaining gives a fill of 0.6, which is drawn as the sweep's
            // alpha.
            float interval = Mathf.Max(0.01f, mine.CalculateFinalRechargeInterval());
            float fill = ready ? 1f : Mathf.Clamp01(1f - mine.cooldownRemaining / interval);
            if (sweep)
            {
                sweep.enabled = fill < 1f && !holding;
                sweep.color = new Color(1f, 1f, 1f, fill);
            }
            if (cooldownText)
            {
                // Whole seconds, and a channel never reads as a cooldown.
                cooldownText.text = holding ? ""
                    : !ready ? Mathf.CeilToInt(mine.cooldownRemaining).ToString() : "";
                cooldownText.enabled = cooldownText.text.Length > 0;
            }
        }

        private void SetKey(string text)
        {
            if (keyText && text != key)
            {
                key = text;
                keyText.text = text;
            }
        }

        /// <summary>
        /// Clones icon 3 beside it and takes over the clone's child widgets. It then destroys the
        /// clone's SkillIcon and binding controllers, so the game no longer drives them and this
        /// component writes them instead. Returns false while the HUD has fewer than four icons or
        /// no panel that holds them all.
        /// </summary>
        private bool Build()
        {
            SkillIcon[] icons = hud ? hud.skillIcons : null;
            if (icons == null || icons.Length < 4 || icons[0] == null || icons[3] == null)
            {
                return false;
            }
            panel = IconsPanel(icons);
            if (!panel)
            {
                return false;
            }
            source = icons[3];
            GameObject slot = UnityEngine.Object.Instantiate(source.gameObject,
                source.transform.parent, false);
            slot.name = "ZabuzaKijinSlot";
            LayoutElement fit = slot.GetComponent<LayoutElement>();
            if (!fit)
            {
                fit = slot.AddComponent<LayoutElement>();
            }
            // ignoreLayout keeps the row's layout group from lining the clone up with the other
            // icons, so Place can position it freely.
            fit.ignoreLayout = true;
            SkillIcon copiedIcon = slot.GetComponent<SkillIcon>();
            if (!copiedIcon)
            {
                UnityEngine.Object.Destroy(slot);
                return false;
            }
            root = (RectTransform)slot.transform;
            picture = copiedIcon.iconImage;
            sweep = copiedIcon.cooldownRemapPanel;
            cooldownText = copiedIcon.cooldownText;
            readyPanel = copiedIcon.isReadyPanelObject;
            flashPanel = copiedIcon.flashPanelObject;
            tooltip = copiedIcon.tooltipProvider ? copiedIcon.tooltipProvider : slot.GetComponentInChildren<TooltipProvider>(true);
            if (copiedIcon.stockText)
            {
                copiedIcon.stockText.gameObject.SetActive(false);
            }
            // Destroy only takes effect at the end of the frame, so the target is cleared first.
            copiedIcon.targetSkill = null;
            UnityEngine.Object.Destroy(copiedIcon);
            // The first binding display found supplies the key label. Every binding controller is
            // removed so none can overwrite the text that SetKey writes.
            foreach (InputBindingDisplayController bound
                in slot.GetComponentsInChildren<InputBindingDisplayController>(true))
            {
                if (!keyText)
                {
                    keyText = bound.GetComponent<TextMeshProUGUI>();
                }
                UnityEngine.Object.Destroy(bound);
            }
            if (!picture)
            {
                return false;
            }
            if (tooltip)
            {
                tooltip.titleToken = "QUANENIA_ZABUZA_KIJIN_NAME";
                tooltip.bodyToken = "QUANENIA_ZABUZA_KIJIN_DESCRIPTION";
                tooltip.titleColor = KijinController.color;
            }
            built = true;
            return true;
        }

        private static Transform IconsPanel(SkillIcon[] icons)
        {
            // The deepest Transform holding all the icons is the panel.
            Transform found = icons[0].transform.parent;
            // Returns null if no ancestor contains every non-null icon.
            while (found && !Array.TrueForAll(icons,
                icon => !icon || icon.transform.IsChildOf(found)))
            {
                found = found.parent;
            }
            return found;
        }

        /// <summary>
        /// Finds the highest top edge and the tallest height among the active icons in panel space.
        /// It then moves the slot so its picture's bottom sits slotGap heights above that top,
        /// keeping the source icon's x. For example, a top of 40 and a height of 60 put the bottom
        /// edge at 85. The offset is worked out in the source's parent space and added to the
        /// source's position, and the clone shares that parent because it was created under it.
        /// </summary>
        private bool Place()
        {
            float top = float.MinValue;
            float height = 0f;
            foreach (SkillIcon seen in hud.skillIcons)
            {
                if (!seen || !seen.gameObject.activeInHierarchy)
                {
                    continue;
                }
                PictureBounds(seen, panel, out Vector3 bl, out Vector3 tr);
                top = Mathf.Max(top, tr.y);
                height = Mathf.Max(height, tr.y - bl.y);
            }
            // No active icon with a height means the layout is not built yet.
            if (height <= 0f)
            {
                return false;
            }
            float above = top + height * slotGap;

            Transform item = source.transform;
            Transform home = item.parent;
            PictureBounds(source, panel, out Vector3 iconLow, out _);
            Vector3 apply(Vector3 v) { return panel.TransformPoint(v); }
            Vector3 iconLowLocal = home.InverseTransformPoint(apply(iconLow));
            Vector3 raisedLowLocal = home.InverseTransformPoint(apply(
                new Vector3(iconLow.x, above, iconLow.z)));
            root.localRotation = item.localRotation;
            root.localScale = item.localScale;
            root.localPosition = item.localPosition + (raisedLowLocal - iconLowLocal);
            return true;
        }
    }
}
