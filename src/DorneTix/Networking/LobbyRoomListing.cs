/*
 * A room row's button click copies its displayed room name into the lobby canvas's room name
 * field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DorneTix.Networking
{
    public class LobbyRoomListing : MonoBehaviour
    {
        public Text roomNameText;

        public void OnButtonClick()
        {
            LobbyCanvasManager lC = FindObjectOfType<LobbyCanvasManager>();
            lC.SetRoomName(roomNameText.text);
        }
    }
}
