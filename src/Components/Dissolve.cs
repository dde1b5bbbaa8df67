/*
 * Fades the renderers found on the object and its children when it starts, writing a _Fade value
 * that falls linearly from 1 to 0 over duration seconds, then destroys the object once it reaches
 * 0.
 */
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public class Dissolve : MonoBehaviour
    {
        static readonly int fadeProperty = Shader.PropertyToID("_Fade");

        public float duration = 0.8f;
        Renderer[] renderers;
        MaterialPropertyBlock block;
        float age;

        void Start()
        {
            renderers = GetComponentsInChildren<Renderer>();
            block = new MaterialPropertyBlock();
        }

        void Update()
        {
            age += Time.deltaTime;
            float fade = 1f - Mathf.Clamp01(age / duration);
            foreach (Renderer r in renderers)
            {
                if (!r) continue;
                // Reading the block back first keeps the renderer's other per-renderer overrides
                // intact.
                r.GetPropertyBlock(block);
                block.SetFloat(fadeProperty, fade);
                r.SetPropertyBlock(block);
            }
            if (fade <= 0f) Destroy(gameObject);
        }
    }
}
