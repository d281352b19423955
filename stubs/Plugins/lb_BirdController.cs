// Stand-in for the Living Birds asset-store plug-in's lb_BirdController: birds are art; only the camera is kept.
using UnityEngine;

public class lb_BirdController : MonoBehaviour
{
    public Camera currentCamera;
}
