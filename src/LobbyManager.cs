/*
 * Runs the lobby's ready check, game-mode choice and start of the match over Photon. Each player's
 * ready state is a "Ready" custom property written only through the buffered SetPlayerReadyState
 * RPC, and each change reaches OnPlayerPropertiesUpdate, which redraws the name slots and
 * recomputes whether Start is enabled. The mode is the room property "GameMode", chosen by the
 * master client through two toggles and mirrored on every client. Start must run first, since it
 * pulls the UI references from LobbyProperties.Instance and seeds the local Ready flag.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Photon.Realtime;
using TMPro;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LobbyManager : MonoBehaviourPunCallbacks
{
    public Button readyButton;
    public Button startGameButton;
    public TMP_Text[] playerNames;
    public Image[] playerReadyIcons;

    [Header("ModePanel")]
    public Toggle defaultMode;
    public Toggle ricochetMode;

    private void Start()
    {
        // LobbyProperties sets Instance in its Awake, which Unity runs before Start for objects
        // loaded with the scene, so these references replace any set in the Inspector.
        readyButton = LobbyProperties.Instance.readyButton;
        startGameButton = LobbyProperties.Instance.startGameButton;
        playerNames = LobbyProperties.Instance.playerNames;
        playerReadyIcons = LobbyProperties.Instance.playerReadyIcons;

        UpdateReadyButton();
        InitializeGameModes();

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        // Lets the LoadLevel call in LoadGameScene carry every client to the same scene.
        PhotonNetwork.AutomaticallySyncScene = true;
        readyButton.gameObject.SetActive(true);
        startGameButton.gameObject.SetActive(true);
        startGameButton.interactable = false;
        // Seeds a "Ready" = false property for the local player; ToggleReadyState casts that
        // property to bool and fails if it is missing.
        photonView.RPC("SetPlayerReadyState", RpcTarget.AllBuffered, PhotonNetwork.LocalPlayer.ActorNumber, false);
    }

    private void InitializeGameModes()
    {
        // A room with no "GameMode" yet shows the default mode, and only the master writes that
        // default to the room.
        string currentMode = "default";
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("GameMode"))
        {
            currentMode = (string)PhotonNetwork.CurrentRoom.CustomProperties["GameMode"];
        }
        else if (PhotonNetwork.IsMasterClient)
        {
            // Init a default mode for the server if it's not already set
            Hashtable initialProps = new Hashtable { { "GameMode", currentMode } };
            PhotonNetwork.CurrentRoom.SetCustomProperties(initialProps);
        }

        defaultMode.isOn = currentMode == "default";
        ricochetMode.isOn = currentMode == "ricochet";

        // On the master these two listeners keep exactly one toggle on. Turning one on clears the
        // other and broadcasts the mode, and turning one off while the other is also off turns it
        // back on. For example, when ricochet is clicked, its listener sets defaultMode off. The
        // default listener then gets false but sees ricochet already on, so it does nothing, and
        // "ricochet" is sent. On other clients both branches fail the master check.
        defaultMode.onValueChanged.AddListener((value) =>
        {
            if (value && PhotonNetwork.IsMasterClient)
            {
                ricochetMode.isOn = false;
                photonView.RPC("UpdateGameMode", RpcTarget.All, "default");
            }
            else if (!ricochetMode.isOn && PhotonNetwork.IsMasterClient)
            {
                defaultMode.isOn = true;
            }
        });
        ricochetMode.onValueChanged.AddListener((value) =>
        {
            if (value && PhotonNetwork.IsMasterClient)
            {
                defaultMode.isOn = false;
                photonView.RPC("UpdateGameMode", RpcTarget.All, "ricochet");
            }
            else if (!defaultMode.isOn && PhotonNetwork.IsMasterClient)
            {
                ricochetMode.isOn = true;
            }
        });

        defaultMode.interactable = PhotonNetwork.IsMasterClient;
        ricochetMode.interactable = PhotonNetwork.IsMasterClient;
    }

    [PunRPC]
    private void UpdateGameMode(string mode)
    {
        // Runs on every client, so each writes the same value to the room. Unity's Toggle raises
        // onValueChanged only when isOn really changes, so reassigning the shown value here or in
        // OnRoomPropertiesUpdate does not loop back through the listeners.
        Hashtable newProps = new Hashtable { { "GameMode", mode } };
        PhotonNetwork.CurrentRoom.SetCustomProperties(newProps);
        defaultMode.isOn = mode == "default";
        ricochetMode.isOn = mode == "ricochet";
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged.ContainsKey("GameMode"))
        {
            string mode = (string)propertiesThatChanged["GameMode"];
            defaultMode.isOn = mode == "default";
            ricochetMode.isOn = mode == "ricochet";
        }
    }

    private void UpdateReadyButton()
    {
        // Starts in the not-ready look that ToggleReadyState also uses: red at rest and green on
        // hover.
        ColorBlock colors = readyButton.colors;
        colors.normalColor = new Color(1f, 0f, 0f, 1f);
        colors.highlightedColor = new Color(0f, 1f, 0f, 1f);
        colors.pressedColor = new Color(0f, 1f, 0f, 0.5f);
        colors.selectedColor = colors.normalColor;
        colors.disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        readyButton.colors = colors;
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (changedProps.ContainsKey("Ready"))
        {
            // Runs on each client for any player's Ready change, and each client sends both
            // buffered RPCs to all.
            photonView.RPC("UpdatePlayerList", RpcTarget.AllBuffered);
            photonView.RPC("CheckAllPlayersReady", RpcTarget.AllBuffered);
        }
    }

    public void ToggleReadyState()
    {
        bool newReadyState = !(bool)PhotonNetwork.LocalPlayer.CustomProperties["Ready"];

        readyButton.GetComponentInChildren<TMP_Text>().text = newReadyState ? "Cancel" : "Ready";
        ColorBlock colors = readyButton.colors;
        // Once ready, the button rests green and turns red on hover or press, the reverse of the
        // not-ready look.
        colors.normalColor = newReadyState ? new Color(0f, 1f, 0f, 1f) : new Color(1f, 0f, 0f, 1f);
        colors.highlightedColor = newReadyState ? new Color(1f, 0f, 0f, 1f) : new Color(0f, 1f, 0f, 1f);
        colors.pressedColor = newReadyState ? new Color(1f, 0f, 0f, 0.5f) : new Color(0f, 1f, 0f, 0.5f);
        colors.selectedColor = colors.normalColor;
        colors.disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        colors.colorMultiplier = 1f;
        colors.fadeDuration = 0.1f;
        readyButton.colors = colors;

        photonView.RPC("SetPlayerReadyState", RpcTarget.AllBuffered, PhotonNetwork.LocalPlayer.ActorNumber, newReadyState);
    }

    [PunRPC]
    private void SetPlayerReadyState(int actorNumber, bool ready)
    {
        // GetPlayer returns null for an actor no longer in the room, who is skipped.
        Player player = PhotonNetwork.CurrentRoom.GetPlayer(actorNumber);
        Hashtable playerProps = new Hashtable { { "Ready", ready } };
        player?.SetCustomProperties(playerProps);
    }

    /// <summary>
    /// Treats an empty player list as all ready. A player whose "Ready" property has not arrived
    /// yet counts as not ready.
    /// </summary>
    [PunRPC]
    private void CheckAllPlayersReady()
    {
        bool allReady = true;
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties["Ready"] is not true)
            {
                allReady = false;
                break;
            }
        }
        startGameButton.interactable = allReady;
    }

    public void StartGame()
    {
        if (PhotonNetwork.PlayerList.Length != 0)
        {
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;

            photonView.RPC("LoadGameScene", RpcTarget.All);
        }
    }

    [PunRPC]
    private void LoadGameScene()
    {
        // Every client receives this RPC, but only the owner of this view acts. It destroys the
        // lobby object over the network and loads "Game", which the other clients follow through
        // AutomaticallySyncScene.
        if (photonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
            PhotonNetwork.LoadLevel("Game");
        }
    }
    [PunRPC]
    private void UpdatePlayerList()
    {
        // Every slot is cleared first so that slots left by a departed player go blank. The second
        // loop fills slot i from PlayerList[i], so the slot arrays need an entry for each player
        // in the room.
        for (int i = 0; i < playerNames.Length; i++)
        {
            playerNames[i].text = "";
            playerReadyIcons[i].gameObject.SetActive(false);
        }

        Player[] players = PhotonNetwork.PlayerList;
        print("Len: " + players.Length);
        for (int i = 0; i < players.Length; i++)
        {
            playerNames[i].text = players[i].NickName;
            playerReadyIcons[i].gameObject.SetActive(true);
            bool isReady = players[i].CustomProperties["Ready"] is true;
            playerReadyIcons[i].color = isReady ? Color.green : Color.red;
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        // Every client already in the room gets this callback and sends the same buffered RPC,
        // each writing false for the newcomer.
        photonView.RPC("SetPlayerReadyState", RpcTarget.AllBuffered, newPlayer.ActorNumber, false);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        photonView.RPC("UpdatePlayerList", RpcTarget.AllBuffered);
        photonView.RPC("CheckAllPlayersReady", RpcTarget.AllBuffered);
        // Unity names instantiated copies with a "(Clone)" suffix. This only finds an object named
        // after the leaving player's nickname plus that suffix.
        GameObject leavingPlayer = GameObject.Find(otherPlayer.NickName + "(Clone)");
        if (leavingPlayer != null)
            PhotonNetwork.Destroy(leavingPlayer);
    }

    public void DisconnectLocalPlayer()
    {
        PhotonNetwork.LeaveRoom();
        // The menu is loaded locally with SceneManager rather than PhotonNetwork.LoadLevel, so
        // other clients stay in the lobby.
        SceneManager.LoadScene("Menu");
    }
}
