// Stand-in for Unity's old networking layer (UnityEngine.Networking): one machine is the server, the host and the only
// player, so every authority test passes; the writer and reader really serialise, for state hand-offs.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active => true;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => true;
        public bool isClient => true;
        public bool isLocalPlayer => true;
        public bool hasAuthority => true;
    }

    public class NetworkWriter
    {
        internal readonly List<byte> bytes = new List<byte>();

        public void Write(int value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void Write(uint value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void Write(float value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void Write(bool value) => bytes.Add(value ? (byte)1 : (byte)0);
        public void Write(byte value) => bytes.Add(value);

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public byte[] ToArray() => bytes.ToArray();
    }

    public class NetworkReader
    {
        private readonly byte[] buffer;
        private int position;

        public NetworkReader(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public NetworkReader(NetworkWriter writer) : this(writer.ToArray())
        {
        }

        public int ReadInt32()
        {
            position += 4;
            return BitConverter.ToInt32(buffer, position - 4);
        }

        public uint ReadUInt32()
        {
            position += 4;
            return BitConverter.ToUInt32(buffer, position - 4);
        }

        public float ReadSingle()
        {
            position += 4;
            return BitConverter.ToSingle(buffer, position - 4);
        }

        public bool ReadBoolean() => buffer[position++] != 0;
        public byte ReadByte() => buffer[position++];
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    }
}
