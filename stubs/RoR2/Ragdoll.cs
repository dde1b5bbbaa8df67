// Stand-in for the game's RoR2.RagdollController: a model's limbs held still while the body lives, let go when a
// death state begins the ragdoll (the animator stops and each limb's collider and rigidbody take over).
using UnityEngine;

namespace RoR2
{
    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];

        // The limbs start with the given velocity; no physics runs here, so they keep it as a value only.
        public void BeginRagdoll(Vector3 force)
        {
            Animator animator = GetComponent<Animator>();
            if (animator)
            {
                animator.enabled = false;
            }
            foreach (Transform bone in bones)
            {
                Collider collider = bone ? bone.GetComponent<Collider>() : null;
                Rigidbody rigidbody = bone ? bone.GetComponent<Rigidbody>() : null;
                if (collider)
                {
                    collider.enabled = true;
                }
                if (rigidbody)
                {
                    rigidbody.isKinematic = false;
                    rigidbody.velocity = force;
                }
            }
        }
    }
}
