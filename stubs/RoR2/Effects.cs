// Stand-in for the game's effects: EffectManager instantiates the effect prefab with its EffectData and writes
// "effect <prefab> <origin> x<scale>" to GameHost's record; EffectComponent applies the data when it starts;
// VFXAttributes, DestroyOnTimer and ShakeEmitter ("shake <position> <amplitude>").
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Vector3 start;
        public float genericFloat;
        public uint genericUInt;
        public GameObject rootObject;

        private GameObject networkedObject;

        // One machine: the reference is the object itself, held as it is given.
        public void SetNetworkedObjectReference(GameObject networkedObject) => this.networkedObject = networkedObject;

        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public bool positionAtReferencedTransform;
        public string soundName;

        private void Start()
        {
            if (effectData == null)
            {
                return;
            }
            Transform referenced = effectData.rootObject ? effectData.rootObject.transform : null;
            if (referenced && positionAtReferencedTransform)
            {
                transform.position = referenced.position;
                transform.rotation = referenced.rotation;
            }
            if (referenced && parentToReferencedTransform)
            {
                transform.SetParent(referenced, true);
            }
            if (applyScale)
            {
                transform.localScale = Vector3.one * effectData.scale;
            }
            if (!string.IsNullOrEmpty(soundName))
            {
                Util.PlaySound(soundName, gameObject);
            }
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority
        {
            Always
        }

        public bool DoNotPool;
        public VFXPriority vfxPriority;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;

        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    public static class EffectManager
    {
        /// <summary>
        /// The transmit argument is ignored here and nothing goes over the network, unlike the
        /// game, which with transmit set also sends the effect to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null)
            {
                return;
            }
            GameHost.Note("effect " + effectPrefab.name + " " + effectData.origin + " x" + effectData.scale.ToString("0.##"));
            GameObject effect = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData.Clone();
            }
        }

        /// <summary>
        /// In this stub no sound is played and transmit is ignored: a known event is only written
        /// to the record, where the game plays it at the position.
        /// </summary>
        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
            string eventName = NetworkSoundEventCatalog.GetEventNameFromEventIndex(soundEventIndex);
            if (!string.IsNullOrEmpty(eventName))
            {
                GameHost.Note("sound " + eventName + " " + soundPosition);
            }
        }
    }

    public class ShakeEmitter : MonoBehaviour
    {
        /// <summary>
        /// The wave, radius and scale flag are not used here, so no camera shakes; the game's
        /// emitter shakes cameras within the radius. This stub only writes the record and destroys
        /// the empty object after duration.
        /// </summary>
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius,
            bool scaleShakeRadiusWithLocalScale)
        {
            GameHost.Note("shake " + position + " " + wave.amplitude.ToString("0.##"));
            var emitter = new GameObject("ShakeEmitter").AddComponent<ShakeEmitter>();
            emitter.transform.position = position;
            Object.Destroy(emitter.gameObject, duration);
            return emitter;
        }
    }
}
