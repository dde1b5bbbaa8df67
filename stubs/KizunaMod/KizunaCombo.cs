// Stand-in for KizunaMod's combo data: a combo's radius, duration and the keyed times and numbers its parts read.
using System.Collections.Generic;

namespace KizunaMod
{
    public class KizunaCombo
    {
        public readonly string name;
        public float radius;
        public float duration;
        private readonly Dictionary<string, float> keys = new Dictionary<string, float>();

        internal KizunaCombo(string name, float radius, float duration, params (string key, float value)[] keys)
        {
            this.name = name;
            this.radius = radius;
            this.duration = duration;
            foreach (var (key, value) in keys)
            {
                this.keys[key] = value;
            }
        }

        // A missing key throws rather than reading 0, which would fire a Passed at once and hide the mistake.
        public float this[string key]
        {
            get
            {
                if (!keys.TryGetValue(key, out var value))
                {
                    throw new KeyNotFoundException("Kizuna combo " + name + " has no key " + key);
                }
                return value;
            }
        }
    }
}
