// Stand-in for Photon PUN 2 (ExitGames.Client.Photon.Hashtable): not the real client; no sockets, one client in-process.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(IDictionary<object, object> other) : base(other) { }

        // Like Photon's Hashtable: a missing key reads as null.
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }
}
