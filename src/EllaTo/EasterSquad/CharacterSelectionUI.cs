/*
 * Drives the character selection buttons for the local player: each click passes the local Photon
 * player ID to the scene's GameManager. Joining a room shows the start button on the master client
 * and the info panel on every other client.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EllaTo.EasterSquad
{

    public class CharacterSelectionUI : MonoBehaviour
    {
        public GameObject infoPanel;
        public GameObject startGameButton;

        private DorneTix.Networking.NetworkManager networkManager;
        private GameManager gameManager;

        // Use this for initialization
        void Start()
        {
            CacheComponents();
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Finds both managers lazily. The null checks mean the join-room handler is subscribed
        /// only once, and each click handler calls this first so the references are set even if
        /// Start has not run yet.
        /// </summary>
        private void CacheComponents()
        {
            if (gameManager == null)
            {
                gameManager = FindObjectOfType<GameManager>();
            }
            if (networkManager == null)
            {
                networkManager = FindObjectOfType<DorneTix.Networking.NetworkManager>();
                networkManager.OnEventJoinRoom += OnEventJoinedRoom;
            }
        }

        public void OnClickChangePlayer()
        {
            CacheComponents();
            gameManager.CycleCharacter(PhotonNetwork.player.ID);
        }

        public void OnClickChangeSkin()
        {
            CacheComponents();
            gameManager.CycleCharacterSkin(PhotonNetwork.player.ID);
        }

        public void OnClickStartGame()
        {
            CacheComponents();
            gameManager.StartGame();
        }

        public void OnEventJoinedRoom()
        {
            infoPanel.SetActive(!PhotonNetwork.isMasterClient);
            startGameButton.SetActive(PhotonNetwork.isMasterClient);
        }
    }
}
