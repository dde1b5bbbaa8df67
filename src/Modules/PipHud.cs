using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // Shows a count on a skill slot of the HUD while the HUD follows a body that registered one:
    // a row of pips, some filled, and a number of points beside them, in the source's colour.
    public static class PipHud
    {
        public class Source
        {
            public string bodyName;
            public int pips;
            public Func<CharacterBody, int> filled;
            public Func<CharacterBody, int> points;
            public Color color;
            // The skill icon it sits on, 0 for the primary to 3 for the special.
            public int slot;
        }

        // What a slot shows, each time it changes, for a host that prints rather than draws.
        public static event Action<CharacterBody, int, string> Shown;

        private static readonly List<Source> sources = new List<Source>();

        public static void Register(Source source)
        {
            if (sources.Count == 0)
            {
                On.RoR2.UI.HUD.Awake += (orig, self) =>
                {
                    orig(self);
                    self.gameObject.AddComponent<Pips>().hud = self;
                };
            }
            sources.Add(source);
        }

        private static string Text(Source source, CharacterBody body)
        {
            int filled = Mathf.Clamp(source.filled(body), 0, source.pips);
            string row = new string('●', filled) + new string('○', source.pips - filled);
            string points = source.points(body).ToString();
            return row.Length > 0 ? row + " " + points : points;
        }

        private class Pips : MonoBehaviour
        {
            public HUD hud;
            private CharacterBody body;
            private readonly Dictionary<Source, TextMeshProUGUI> labels = new Dictionary<Source, TextMeshProUGUI>();
            private readonly Dictionary<Source, string> shown = new Dictionary<Source, string>();

            private void Update()
            {
                GameObject target = hud ? hud.targetBodyObject : null;
                CharacterBody now = target ? target.GetComponent<CharacterBody>() : null;
                if (now != body)
                {
                    body = now;
                    shown.Clear();
                }
                foreach (Source source in sources)
                {
                    bool mine = body && body.bodyIndex != BodyIndex.None && body.bodyIndex == BodyCatalog.FindBodyIndex(source.bodyName);
                    if (!mine)
                    {
                        if (labels.TryGetValue(source, out TextMeshProUGUI idle) && idle)
                        {
                            idle.gameObject.SetActive(false);
                        }
                        continue;
                    }
                    TextMeshProUGUI label = Label(source);
                    if (!label)
                    {
                        continue;
                    }
                    label.gameObject.SetActive(true);
                    string text = Text(source, body);
                    if (!shown.TryGetValue(source, out string was) || was != text)
                    {
                        shown[source] = text;
                        label.text = text;
                        Shown?.Invoke(body, source.slot, text);
                    }
                }
            }

            // The skill icons may not exist on the HUD's first frames, so the label is built on
            // the first frame that has its slot.
            private TextMeshProUGUI Label(Source source)
            {
                if (labels.TryGetValue(source, out TextMeshProUGUI label) && label)
                {
                    return label;
                }
                SkillIcon[] icons = hud.skillIcons;
                if (source.slot >= icons.Length || !icons[source.slot])
                {
                    return null;
                }
                GameObject row = new GameObject("PipHud" + source.slot, typeof(RectTransform));
                RectTransform place = (RectTransform)row.transform;
                place.SetParent(icons[source.slot].transform, false);
                // Just under the icon, as wide as it.
                place.anchorMin = new Vector2(0f, -0.35f);
                place.anchorMax = new Vector2(1f, 0f);
                place.offsetMin = Vector2.zero;
                place.offsetMax = Vector2.zero;
                label = row.AddComponent<TextMeshProUGUI>();
                label.color = source.color;
                labels[source] = label;
                return label;
            }
        }
    }
}
