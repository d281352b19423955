/*
 * Restarts the session. Backspace or a call to HardReset disconnects from Photon, waits one second
 * and then reloads the active scene by name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameHardReset : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            HardReset();
        }
    }

    public void HardReset()
    {
        StartCoroutine(HardResetCoroutine());
    }

    IEnumerator HardResetCoroutine()
    {
        PhotonNetwork.Disconnect();
        yield return new WaitForSeconds(1.0f);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
