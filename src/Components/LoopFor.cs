/*
 * Lets an effect play for duration seconds, or for EffectData's genericFloat when that is
 * positive, then stops and clears the particle systems under it and fades each light under it over
 * 0.5 s through LightFade. Stop may also be called early, and the stopped flag keeps Update from
 * calling it again.
 */
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public class LoopFor : MonoBehaviour
    {
        public float duration = 1f;
        float age;
        bool stopped;

        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            if (effect && effect.effectData != null && effect.effectData.genericFloat > 0f)
                duration = effect.effectData.genericFloat;
        }

        void Update()
        {
            age += Time.deltaTime;
            if (stopped || age < duration) return;
            Stop();
        }

        public void Stop()
        {
            stopped = true;
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            foreach (Light l in GetComponentsInChildren<Light>()) l.gameObject.AddComponent<LightFade>().duration = 0.5f;
        }
    }
}
