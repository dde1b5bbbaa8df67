// Stand-in for the game's Util helpers the mod calls (sounds are written to GameHost's record as
// "sound <event> <object>", nothing is played) and TeleportHelper.
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        private static uint lastPlayingId;

        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString))
            {
                return 0;
            }
            GameHost.Note("sound " + soundString + " " + GetBestBodyName(gameObject));
            return ++lastPlayingId;
        }

        /// <summary>
        /// attackSpeedStat is ignored in this stub; the game hands it to the sound as its attack
        /// speed parameter, so the recorded note is the same as for a plain PlaySound.
        /// </summary>
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) =>
            PlaySound(soundString, gameObject);

        // A ray that passes through the caster's own colliders.
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance,
            LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            float best = float.PositiveInfinity;
            hitInfo = default;
            foreach (RaycastHit hit in Physics.RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction))
            {
                HurtBox hurtBox = HurtBox.Of(hit.collider);
                GameObject owner = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : null;
                if (hit.distance < best && (!bodyObject || (owner != bodyObject && !hit.collider.transform.IsChildOf(bodyObject.transform))))
                {
                    best = hit.distance;
                    hitInfo = hit;
                }
            }
            return best < float.PositiveInfinity;
        }

        /// <summary>
        /// effectOriginMaster is ignored in this stub, unlike the game, which lets that master's
        /// luck reroll the chance, so a roll here is always a single draw.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null) =>
            percentChance > 0f && Random.Range(0f, 100f) < percentChance;

        /// <summary>
        /// The game looks up the body's localised display name; this stub uses the object's own
        /// name and strips any trailing "(Clone)", so "Foo(Clone)" gives "Foo".
        /// </summary>
        public static string GetBestBodyName(GameObject bodyObject)
        {
            if (!bodyObject)
            {
                return "???";
            }
            string name = bodyObject.name;
            return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
        }
    }

    public static class TeleportHelper
    {
        // Puts the body's feet on the point and stops its fall.
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (!body)
            {
                return;
            }
            body.transform.position += targetFootPosition - body.footPosition;
            CharacterMotor motor = body.characterMotor;
            if (motor)
            {
                motor.velocity = Vector3.zero;
            }
        }
    }
}
