namespace DorneTix.Networking
{
    using UnityEngine;

    /// <summary>
    /// Does common tasks for networked objects that they will reference
    /// </summary>
    public class NetworkHelper
    {
        /// <summary>
        /// Gets a cached component. If it can't get the cached one, it fetches it and makes a new cached one
        /// </summary>
        public static T GetCachedComponent<T>(GameObject gameObject, ref T cachedComponent) where T : MonoBehaviour
        {
            // Unity's null check also treats destroyed components as null, so a destroyed cache is
            // fetched again.
            if (cachedComponent == null)
                cachedComponent = gameObject.GetComponent<T>();
            return cachedComponent;
        }

        /// <summary>
        /// Gets a cached scene object or find the one on the scene if it is the first time
        /// </summary>
        public static T GetCachedSceneObject<T>(GameObject gameObject, ref T cachedSceneObject) where T : MonoBehaviour
        {
            if (cachedSceneObject == null)
                cachedSceneObject = GameObject.FindObjectOfType<T>();
            return cachedSceneObject;
        }

        /// <summary>
        /// Fetches a custom property and returns the value
        /// </summary>
        public static T GetCustomProperty<T>(PhotonView view, string property, T offlineValue, T defaultValue)
        {
            // Offline mode returns before any view or owner access, so view may be null offline.
            if (PhotonNetwork.offlineMode)
                return offlineValue;

            // A missing view, owner or key yields defaultValue. A stored value of another type
            // makes the cast throw.
            if (view != null && view.owner != null && view.owner.CustomProperties.ContainsKey(property))
                return (T)view.owner.CustomProperties[property];
            return defaultValue;
        }

        /// <summary>
        /// Sets a custom properties and sets a offline variable depending on if the server is online or offline
        /// </summary>
        public static void SetCustomProperty<T>(PhotonView view, string property, ref T offlineVariable, T value)
        {
            // Offline only the given variable changes. Online only the owner's properties change,
            // and the variable is left untouched.
            if (PhotonNetwork.offlineMode)
            {
                offlineVariable = value;
                return;
            }
            // The value is sent through Photon, so T must be a type Photon can serialise.
            ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
            hashtable.Add(property, value);
            view.owner.SetCustomProperties(hashtable);
        }

        /// <summary>
        /// Fetches a player custom property and returns the value
        /// </summary>
        public static T PlayerGetCustomProperty<T>(string property, T offlineValue, T defaultValue)
        {
            if (PhotonNetwork.offlineMode)
                return offlineValue;

            // Same rule for the local player: a missing key yields defaultValue, and a mismatched
            // type throws on the cast.
            if (PhotonNetwork.player.CustomProperties.ContainsKey(property))
                return (T)PhotonNetwork.player.CustomProperties[property];
            return defaultValue;
        }

        /// <summary>
        /// Sets a player custom properties and sets a offline variable depending on if the server is online or offline
        /// </summary>
        public static void PlayerSetCustomProperty<T>(string property, ref T offlineVariable, T value)
        {
            if (PhotonNetwork.offlineMode)
            {
                offlineVariable = value;
                return;
            }
            ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
            hashtable.Add(property, value);
            PhotonNetwork.player.SetCustomProperties(hashtable);
        }


        /// <summary>
        /// Checks if an objects been instaniated and has an owner
        /// </summary>
        public static bool SceneObjectReady<T>() where T : Component
        {
            // Only the first instance found is checked. Ready means it has a PhotonView with an
            // assigned owner.
            T objectComponent = GameObject.FindObjectOfType<T>();
            if (objectComponent == null) return false;
            PhotonView objectComponentView = objectComponent.GetComponent<PhotonView>();
            if (objectComponentView == null) return false;
            if (objectComponentView.owner == null) return false;
            return true;

        }
    }
}
