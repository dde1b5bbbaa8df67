// Stand-in for the game's RoR2.Orbs namespace: the mod imports it but fires no orbs, so only the namespace is needed.
namespace RoR2.Orbs
{
    public class OrbManager : UnityEngine.MonoBehaviour
    {
    }
}
