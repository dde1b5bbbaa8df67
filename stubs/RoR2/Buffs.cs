// Stand-in for the game's BuffDef and BuffIndex. The buff catalog gives each def its index; a body counts buffs by it.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    public class BuffDef : ScriptableObject
    {
        private static readonly Dictionary<BuffIndex, BuffDef> byIndex = new Dictionary<BuffIndex, BuffDef>();

        private BuffIndex index = BuffIndex.None;

        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public Sprite iconSprite;

        public BuffIndex buffIndex
        {
            get => index;
            set
            {
                index = value;
                if (value != BuffIndex.None)
                {
                    byIndex[value] = this;
                }
            }
        }

        internal static BuffDef Find(BuffIndex buffIndex) => byIndex.TryGetValue(buffIndex, out BuffDef def) ? def : null;
    }
}
