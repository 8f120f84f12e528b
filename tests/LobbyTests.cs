/*
 * Checks the lobby scene from one client's side: spawn slot assignment, the ready toggle and its
 * colours, the game-mode toggles, starting, leaving, and the ready RPCs. Each test reaches the
 * lobby either as master through ToLobby or by joining a room that NetworkSide opened. It then
 * drives input through Run command strings and simulated remote players. The assertions read
 * Photon custom properties and the slot-indexed LobbyProperties arrays. SpawnIndex unboxes the
 * custom property directly, so it throws if the property is missing or is not an int.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : SceneTest
{
    static int SpawnIndex(Player player)
    {
        return (int)player.CustomProperties["SpawnIndex"];
    }

    /// <summary>
    /// Slots follow PlayerList order, as the join tests show: Bob, the second player in the room,
    /// appears at slot 1.
    /// </summary>
    static string Name(int slot)
    {
        return LobbyProperties.Instance.playerNames[slot].text;
    }

    static Image Icon(int slot)
    {
        return LobbyProperties.Instance.playerReadyIcons[slot];
    }

    [Fact]
    public void J08_MasterAssignsSlotsAndAvatarSpawns()
    {
        ToLobby();
        Player bob = NetworkSide.Join("Bob"), carl = NetworkSide.Join("Carl");
        // The local player gets 0, and Bob and Carl get 1 and 2 in join order.
        Assert.Equal(new[] { 0, 1, 2 }, PhotonNetwork.PlayerList.Select(SpawnIndex));
        NetworkSide.Leave(bob);
        // Carl had index 2 before Bob left and has 1 afterwards, so indices are reassigned on
        // leave rather than kept.
        Assert.Equal(1, SpawnIndex(carl));

        // The local player has index 0 and must land on LobbySpawn1, so the spawn point names run
        // one ahead of SpawnIndex. The point is moved before the wait so the avatar's final
        // position shows which point was used.
        Find<Transform>("LobbySpawn1").position = new Vector3(1, 2, 3);
        Run("wait 30");
        GameObject avatar = (GameObject)PhotonNetwork.LocalPlayer.TagObject;
        Assert.True(avatar.GetComponent<PhotonView>().IsMine);
        Assert.Equal(new Vector3(1, 2, 3), avatar.transform.position);
    }

    [Fact]
    public void J08_SpawnIndicesWrapAround()
    {
        ToLobby();
        LobbySpawnPlayers spawn = Find<LobbySpawnPlayers>("LobbySpawnPlayers");
        // With only three positions left, the fourth player's index wraps: 3 % 3 = 0.
        spawn.spawnPositions = spawn.spawnPositions.Take(3).ToArray();
        Run("join Bob", "join Carl", "join Dan");
        Assert.Equal(new[] { 0, 1, 2, 0 }, PhotonNetwork.PlayerList.Select(SpawnIndex));
    }

    [Fact]
    public void J09_ReadyButtonFlipsStateAndEnablesStart()
    {
        ToLobby();
        Button ready = Find<Button>("Ready"), start = Find<Button>("Start");
        Run("click Ready");
        // The first click stores Ready as a bool true, relabels the button Cancel and turns both
        // the button and the slot icon green.
        Assert.True((bool)PhotonNetwork.LocalPlayer.CustomProperties["Ready"]);
        Assert.Equal("Cancel", Find<TMP_Text>("ReadyLabel").text);
        Assert.Equal(Color.green, ready.colors.normalColor);
        Assert.Equal("Me", Name(0));
        Assert.Equal(Color.green, Icon(0).color);
        // Start is usable once every player in the room, here only the master, is ready.
        Assert.True(start.interactable);

        Run("click Ready");
        Assert.False((bool)PhotonNetwork.LocalPlayer.CustomProperties["Ready"]);
        Assert.Equal("Ready", Find<TMP_Text>("ReadyLabel").text);
        Assert.Equal(Color.red, ready.colors.normalColor);
        Assert.Equal(Color.red, Icon(0).color);
        Assert.False(start.interactable);
    }

    [Fact]
    public void J09_PlayerWithoutReadyCountsAsNotReady()
    {
        // the host's Ready has not reached this client yet
        NetworkSide.OpenRoom("arena", "Host");
        ToMenu();
        // The empty step comes between typing and clicking, as in the menu tests where buttons
        // enable after such a step. Then wait 2 lets the join finish.
        Run("type InputJoin arena", "type InputNickname Me", "", "click Join", "wait 2", "click Ready");
        Assert.Equal(("Host", "Me"), (Name(0), Name(1)));
        // The host has no Ready property yet and still shows red, so a missing property counts as
        // not ready and keeps Start disabled.
        Assert.Equal((Color.red, Color.green), (Icon(0).color, Icon(1).color));
        Assert.False(Find<Button>("Start").interactable);
    }

    [Fact]
    public void J10_MasterTogglesChooseGameMode()
    {
        ToLobby();
        Toggle defaultMode = Find<Toggle>("DefaultMode"), ricochet = Find<Toggle>("RicochetMode");
        Assert.Equal("default", PhotonNetwork.CurrentRoom.CustomProperties["GameMode"]);
        Assert.True(defaultMode.interactable && ricochet.interactable);
        Run("set RicochetMode true");
        Assert.Equal("ricochet", PhotonNetwork.CurrentRoom.CustomProperties["GameMode"]);
        // Turning Ricochet off on its own does not change the mode, and Ricochet stays on, so one
        // toggle always stays selected. Only switching the other toggle on changes GameMode.
        Assert.False(defaultMode.isOn);
        Run("set RicochetMode false");
        Assert.True(ricochet.isOn);
        Run("set DefaultMode true");
        Assert.Equal("default", PhotonNetwork.CurrentRoom.CustomProperties["GameMode"]);
        Assert.False(ricochet.isOn);
    }

    [Fact]
    public void J10_NonMasterTogglesFollowMaster()
    {
        NetworkSide.OpenRoom("arena", "Host");
        ToMenu();
        Run("type InputJoin arena", "", "click Join", "wait 2");
        Toggle defaultMode = Find<Toggle>("DefaultMode"), ricochet = Find<Toggle>("RicochetMode");
        // For a non-master the toggles are read-only. They must follow every change to the room's
        // GameMode property.
        Assert.False(defaultMode.interactable || ricochet.interactable);
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "GameMode", "ricochet" } });
        Assert.True(ricochet.isOn && !defaultMode.isOn);
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "GameMode", "default" } });
        Assert.True(defaultMode.isOn && !ricochet.isOn);
    }

    [Fact]
    public void J11_StartClosesRoomAndLoadsGame()
    {
        ToLobby();
        Run("click Ready", "click Start");
        // The room is closed and hidden as soon as Start is clicked, before the Game scene
        // finishes loading a second later.
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen || PhotonNetwork.CurrentRoom.IsVisible);
        Run("wait 1");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J12_JoinAndLeaveUpdateListAndReadiness()
    {
        ToLobby();
        Run("click Ready", "join Bob");
        Player bob = PhotonNetwork.PlayerList[1];
        // A newly joined player starts not ready. That blocks Start even though the master is
        // ready.
        Assert.False((bool)bob.CustomProperties["Ready"]);
        Assert.Equal("Bob", Name(1));
        Assert.Equal(Color.red, Icon(1).color);
        Assert.False(Find<Button>("Start").interactable);
        Run("leave Bob");
        // Leaving clears the slot to an empty name and a hidden icon, and Start becomes usable
        // again.
        Assert.Equal("", Name(1));
        Assert.False(Icon(1).gameObject.activeSelf);
        Assert.True(Find<Button>("Start").interactable);
    }

    [Fact]
    public void J13_LeaveLoadsMenu()
    {
        ToLobby();
        Run("click Leave", "wait 1");
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J14_PlayerReadySetsReadyByActor()
    {
        ToLobby();
        Player bob = NetworkSide.Join("Bob");
        PhotonView view = Find<PhotonView>("LobbyManager");
        // The RPC identifies the player by actor number, and it must update both the Ready
        // property and that slot's icon.
        view.RPC("UpdatePlayerReadyState", RpcTarget.All, bob.ActorNumber, true);
        Assert.True((bool)bob.CustomProperties["Ready"]);
        Assert.Equal(Color.green, Icon(1).color);
    }

    [Fact]
    public void J14_PlayerReadyIgnoresLeftActor()
    {
        ToLobby();
        Player bob = NetworkSide.Join("Bob");
        NetworkSide.Leave(bob);
        PhotonView view = Find<PhotonView>("LobbyManager");
        // Both ready RPCs must cope with an actor number that no longer belongs to anyone in the
        // room. The departed player's Player object keeps Ready false.
        view.RPC("UpdatePlayerReadyState", RpcTarget.All, bob.ActorNumber, true);
        view.RPC("SetPlayerReadyState", RpcTarget.All, bob.ActorNumber, true);
        Assert.False((bool)bob.CustomProperties["Ready"]);
    }
}
