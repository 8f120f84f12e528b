/*
 * Drives the main menu. It keeps the create and join buttons disabled while their room-name fields
 * are empty, sets the Photon nickname, and creates or joins a room by name. Both paths end in
 * OnJoinedRoom, which loads the Lobby scene through Photon.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ExitGames.Client.Photon;

public class MenuManager : MonoBehaviourPunCallbacks
{
    public TMP_InputField inputCreate;
    public TMP_InputField inputJoin;
    public TMP_InputField inputNickname;
    public Button createRoomButton;
    public Button joinRoomButton;

    private void Start()
    {
        if (string.IsNullOrEmpty(PhotonNetwork.NickName))
        {
            // Random.Range with int bounds excludes the upper bound, so names run from Player1000
            // to Player9998.
            PhotonNetwork.NickName = $"Player{Random.Range(1000, 9999)}";
        }

        if (inputNickname != null)
        {
            inputNickname.text = PhotonNetwork.NickName;
        } 
    }
    public void Update()
    {    
        // Checked every frame so the buttons follow the text as it is typed.
        if (inputCreate.text == "")
        {
            createRoomButton.interactable = false;
        }
        else
        {
            createRoomButton.interactable = true;
        }
        if (inputJoin.text == "")
        {
            joinRoomButton.interactable = false;
        }
        else
        {
            joinRoomButton.interactable = true;
        }
    }

    public void CreateRoom()
    {
        if (inputCreate.text != "")
        {
            SetPlayerNickname();
            RoomOptions options = new RoomOptions()
            {
                MaxPlayers = 4
            };
            PhotonNetwork.CreateRoom(inputCreate.text, options);
        }

    }
    public void JoinRoom()
    {
        if (inputJoin.text != "")
        {
            SetPlayerNickname();
            PhotonNetwork.JoinRoom(inputJoin.text);
        }
    }
    /// <summary>
    /// Also called for the creator, since CreateRoom joins the room it makes.
    /// </summary>
    public override void OnJoinedRoom()
    {
        PhotonNetwork.LoadLevel("Lobby");
    }

    private void SetPlayerNickname()
    {
        if (!string.IsNullOrEmpty(inputNickname.text))
        {
            PhotonNetwork.NickName = inputNickname.text;
        }
        else
        {
            PhotonNetwork.NickName = $"Player{Random.Range(1000, 9999)}";
        }
    }

    public void Exit()
    {
        Application.Quit();
    }
}
