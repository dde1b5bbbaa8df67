// Stand-in for Unity's old networking layer (UnityEngine.Networking): one machine is the server, the host and the only
// player, so every authority test passes. No state crosses a network, so nothing runs the states' serialisers: the
// writer keeps nothing and the reader has nothing to read.
using System;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active => true;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer => true;
    }

    public class NetworkWriter
    {
        public void Write(int value)
        {
        }

        public void Write(Vector3 value)
        {
        }
    }

    public class NetworkReader
    {
        private const string Empty = "No state crosses a network here, so there is nothing to read.";

        public int ReadInt32() => throw new InvalidOperationException(Empty);
        public Vector3 ReadVector3() => throw new InvalidOperationException(Empty);
    }
}
