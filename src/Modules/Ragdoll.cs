using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // Makes a model ready to fall limp when its death state begins the ragdoll.
    public static class Ragdoll
    {
        // Every bone that carries a collider is a limb; it sleeps (kinematic, collider off) while
        // the body lives, so it neither blocks nor drags the living body. Hurt boxes are not limbs.
        public static void Setup(GameObject model)
        {
            List<Transform> bones = new List<Transform>();
            foreach (Collider collider in model.GetComponentsInChildren<Collider>(true))
            {
                if (collider.GetComponent<HurtBox>())
                {
                    continue;
                }
                Rigidbody rigidbody = collider.GetComponent<Rigidbody>();
                if (!rigidbody)
                {
                    rigidbody = collider.gameObject.AddComponent<Rigidbody>();
                }
                rigidbody.isKinematic = true;
                collider.enabled = false;
                bones.Add(collider.transform);
            }
            RagdollController ragdoll = model.GetComponent<RagdollController>();
            if (!ragdoll)
            {
                ragdoll = model.AddComponent<RagdollController>();
            }
            ragdoll.bones = bones.ToArray();
        }
    }
}
