/*
 * Marker whose transform sets where and which way projectiles fire.
 */
using UnityEngine;

namespace DorneTix.Networking
{
    public class NetworkProjectileEmitterPoint : MonoBehaviour
    {
    }
}
