// Stand-in for Photon PUN: a view whose RPC calls are written to the console in place of the network.
using System;

namespace Photon.Pun
{
    public enum RpcTarget { Others }

    public class PhotonView
    {
        public int ViewID { get; set; }

        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            Console.WriteLine($"[RPC] view {ViewID}: {methodName} to {target} ({string.Join(", ", parameters)})");
    }
}
