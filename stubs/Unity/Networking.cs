// Stand-in for Unity's old networking layer (UnityEngine.Networking): one machine is the server, the host and the only
// player, so every authority test passes. No state crosses a network: a writer keeps what it is given, in order,
// and a reader made from it reads that back.
using System.Collections.Generic;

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
        internal readonly List<object> values = new List<object>();

        public void Write(int value) => values.Add(value);
        public void Write(Vector3 value) => values.Add(value);
    }

    public class NetworkReader
    {
        private readonly Queue<object> values;

        public NetworkReader(NetworkWriter writer)
        {
            values = new Queue<object>(writer.values);
        }

        public int ReadInt32() => (int)values.Dequeue();
        public Vector3 ReadVector3() => (Vector3)values.Dequeue();
    }
}
