/*
 * Checks the connect and menu scenes: connecting loads Menu, nickname generation, button enabling
 * by room name, creating and joining rooms, quitting, and the settings sliders and pause panels.
 * Tests start from ToMenu, ToLobby or the Connect scene and feed Run command strings. Empty steps
 * sit between typing and acting. The assertions then read Photon state, the active scene and
 * PlayerPrefs.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SceneTest
{
    static void AssertGenerated(string nick)
    {
        // A generated nickname is Player followed by four digits. Substring(6) skips the six
        // letters of Player, so Player4821 parses to 4821, which must lie in 1000 to 9998.
        Assert.Matches("^Player[0-9]{4}$", nick);
        Assert.InRange(int.Parse(nick.Substring(6)), 1000, 9998);
    }

    [Fact]
    public void J01_ConnectLoadsMenu()
    {
        EngineHost.LoadFirstScene("Connect");
        Run("");
        Assert.True(PhotonNetwork.IsConnected);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J02_NicknameGeneratedAndRegeneratedWhenEmptied()
    {
        ToMenu();
        string shown = Find<TMP_InputField>("InputNickname").text;
        AssertGenerated(shown);
        // The generated name is shown in the field and is already applied as the Photon nickname.
        Assert.Equal(shown, PhotonNetwork.NickName);
        // Typing with no text empties the nickname field. Creating a room must then produce a
        // fresh generated name, never an empty one.
        Run("type InputNickname", "type InputCreate room", "", "click Create");
        AssertGenerated(PhotonNetwork.NickName);
    }

    [Fact]
    public void J03_RoomButtonsNeedRoomName()
    {
        ToMenu();
        Button create = Find<Button>("Create"), join = Find<Button>("Join");
        // Each button depends only on its own field. Text in InputCreate enables Create alone, and
        // text in InputJoin enables Join alone.
        Assert.False(create.interactable || join.interactable);
        Run("type InputCreate a", "");
        Assert.True(create.interactable);
        Assert.False(join.interactable);
        Run("type InputCreate", "type InputJoin b", "");
        Assert.False(create.interactable);
        Assert.True(join.interactable);
    }

    [Fact]
    public void J04_CreateRoomMakesMasterAndLoadsLobby()
    {
        ToLobby();
        Assert.Equal("room", PhotonNetwork.CurrentRoom.Name);
        // Created rooms hold at most four players, and the creator becomes master.
        Assert.Equal(4, PhotonNetwork.CurrentRoom.MaxPlayers);
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.Equal("Me", PhotonNetwork.NickName);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J04_EmptyRoomNameCreatesNothing()
    {
        ToMenu();
        // Calling CreateRoom directly gets past the disabled button, so the method itself must
        // refuse an empty room name.
        Find<MenuManager>("MenuManager").CreateRoom();
        Run("wait 2");
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J05_JoinRoomOfRemoteLoadsLobby()
    {
        NetworkSide.OpenRoom("arena", "Host");
        ToMenu();
        Run("type InputJoin arena", "type InputNickname Ann", "", "click Join", "wait 2");
        Assert.Equal("arena", PhotonNetwork.CurrentRoom.Name);
        // The host who opened the room is listed first, and the joiner is not master.
        Assert.Equal(new[] { "Host", "Ann" }, System.Array.ConvertAll(PhotonNetwork.PlayerList, p => p.NickName));
        Assert.False(PhotonNetwork.IsMasterClient);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J05_UnknownRoomStaysInMenu()
    {
        ToMenu();
        // Joining a room that does not exist leaves the client outside any room and in the menu.
        Run("type InputJoin nowhere", "", "click Join", "wait 2");
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J06_ExitQuits()
    {
        ToMenu();
        Run("click Exit");
        Assert.True(EngineHost.quit);
    }

    [Fact]
    public void J07_SettingsMenuSavesSlidersAndTogglesPanels()
    {
        // A saved volume is loaded into its slider when the menu starts. Sensitivity, which this
        // test does not set, shows 1.
        PlayerPrefs.SetFloat("MasterVolume", 0.3f);
        ToMenu();
        Assert.Equal(0.3f, Find<Slider>("MasterVolume").value);
        Assert.Equal(1f, Find<Slider>("Sensitivity").value);
        Run("set StepsVolume 0.4");
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("StepsVolume"));

        SettingsManager settings = Find<SettingsManager>("SettingsManager");
        // Escape toggles the menu panel. From the settings panel, Escape closes everything instead
        // of going back to the menu panel.
        Run("Escape");
        Assert.True(settings.menuPanel.activeSelf);
        Run("", "Escape");
        Assert.False(settings.menuPanel.activeSelf);
        Run("", "Escape", "click Settings");
        Assert.True(settings.settingsPanel.activeSelf);
        Assert.False(settings.menuPanel.activeSelf);
        Run("", "Escape");
        Assert.False(settings.settingsPanel.activeSelf || settings.menuPanel.activeSelf);
    }
}
