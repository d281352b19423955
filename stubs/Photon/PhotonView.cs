// Stands in for Photon PUN (classic): PhotonView, the network identity of a GameObject.
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    // Set by the scene for scene views (1..999); actor * 1000 + n for network-instantiated views.
    public int viewID;

    public int ownerId { get; internal set; }
    public bool isSceneView { get { return viewID > 0 && viewID < 1000; } }
    public PhotonPlayer owner { get { return isSceneView ? null : PhotonNetwork.Client.PlayerById(ownerId); } }

    public bool isMine
    {
        get
        {
            var client = PhotonNetwork.Client;
            return isSceneView ? client.IsMaster : ownerId > 0 && ownerId == client.player.ID;
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.Client.Rpc(this, methodName, target, parameters ?? new object[0]);
    }

    public static PhotonView Get(Component component)
    {
        return component.GetComponentInParent<PhotonView>();
    }
}
