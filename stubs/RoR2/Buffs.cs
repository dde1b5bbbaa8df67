// Stand-in for the game's BuffDef and BuffIndex. The buff catalog gives each def its index; a body counts buffs by it.
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public Sprite iconSprite;

        public BuffIndex buffIndex { get; internal set; } = BuffIndex.None;
    }
}
