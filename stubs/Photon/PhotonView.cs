// Stand-in for Photon PUN 2 (Photon.Pun.PhotonView): not the real client; no sockets, one client in-process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public int ViewID { get; set; }
        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        public Player Owner { get; set; } // null: no owner (a scene/room object)
        public int OwnerActorNr => Owner?.ActorNumber ?? 0;

        // A view with no owner belongs to the master client (or to this client outside a room).
        public bool IsMine => Owner != null ? Owner == PhotonNetwork.LocalPlayer : PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom;

        public void TransferOwnership(Player newOwner)
        {
            if (OwnershipTransfer != OwnershipOption.Fixed) Owner = newOwner;
        }

        public void TransferOwnership(int newOwnerId)
        {
            TransferOwnership(newOwnerId == 0 ? null : PhotonNetwork.CurrentRoom?.GetPlayer(newOwnerId));
        }

        public static PhotonView Find(int viewID)
        {
            return FindObjectsOfType<PhotonView>().FirstOrDefault(v => v != null && v.ViewID == viewID);
        }

        static readonly Dictionary<Type, MethodInfo[]> rpcCache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] RpcMethods(Type type)
        {
            if (rpcCache.TryGetValue(type, out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.IsDefined(typeof(PunRPC), false)));
            return rpcCache[type] = list.ToArray();
        }

        // Only targets that include this client run here, at once; nothing is sent anywhere.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            // Buffered targets store nothing in this stub, whereas PUN keeps buffered RPCs for
            // players who join later.
            bool here = target == RpcTarget.MasterClient ? PhotonNetwork.IsMasterClient
                : target != RpcTarget.Others && target != RpcTarget.OthersBuffered;
            if (!here) return;
            object[] args = parameters ?? new object[0];
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, this);
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null) continue;
                foreach (MethodInfo method in RpcMethods(behaviour.GetType()))
                {
                    if (method.Name != methodName) continue;
                    ParameterInfo[] ps = method.GetParameters();
                    object[] call = args;
                    if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo))
                        call = args.Append(info).ToArray();
                    else if (ps.Length != args.Length)
                        continue;
                    try
                    {
                        method.Invoke(behaviour, call);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }
    }
}
