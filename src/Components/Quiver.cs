/*
 * Shakes the object about its right axis for 0.6 s with a sine of 55 radians per second, up to 4
 * degrees times strength and damped by the square of the remaining fraction, then restores the
 * start rotation and removes itself.
 */
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public class Quiver : MonoBehaviour
    {
        const float length = 0.6f;
        Quaternion rest;
        float age;
        public float strength = 1f;

        void Start() => rest = transform.rotation;

        void Update()
        {
            age += Time.deltaTime;
            float fade = 1f - Mathf.Clamp01(age / length);
            float angle = Mathf.Sin(age * 55f) * 4f * strength * fade * fade;
            transform.rotation = Quaternion.AngleAxis(angle, transform.right) * rest;
            if (fade <= 0f)
            {
                transform.rotation = rest;
                Destroy(this);
            }
        }
    }
}
