/*
 * Holds the lobby's UI references for LobbyManager to fetch through the static Instance, and
 * forwards the ready and start button clicks to it. A second copy destroys itself in Awake,
 * leaving the first in place.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyProperties : MonoBehaviour
{
    public Button readyButton;
    public Button startGameButton;
    public TMP_Text[] playerNames;
    public Image[] playerReadyIcons;
    public LobbyManager lobbyManager;
    public static LobbyProperties Instance { get; set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void ReadyButton()
    {
        lobbyManager.ToggleReadyState();
    }

    public void StartButton()
    {
        lobbyManager.StartGame();
    }
}
