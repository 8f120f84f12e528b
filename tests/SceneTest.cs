using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

// The stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine and network with the example's scenes, and drives them as a
// user would, through the example's input lines.
public abstract class SceneTest
{
    protected SceneTest()
    {
        EngineHost.Reset();
        NetworkSide.Reset();
        Scenes.Register();
    }

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Execute(line);
        }
    }

    protected static T Find<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    protected static void ToMenu()
    {
        EngineHost.LoadFirstScene("Connect");
        Run("wait 2");
    }

    protected static void ToLobby()
    {
        ToMenu();
        Run("type InputCreate room", "type InputNickname Me", "", "click Create", "wait 2");
    }

    // Starts a match with the given remote players (all ready) and returns the local player
    protected static Transform ToGame(params string[] remotes)
    {
        ToLobby();
        foreach (string nick in remotes)
        {
            NetworkSide.Join(nick).SetCustomProperties(new Hashtable { { "Ready", true } });
        }
        Run("click Ready", "click Start", "wait 2");
        return (Transform)PhotonNetwork.LocalPlayer.TagObject;
    }

    // A remote player's avatar, as that player's client spawns it, with IsDead set by its GameplayManager
    protected static GameObject Remote(string nick, Vector3 position)
    {
        Player player = PhotonNetwork.PlayerList.First(p => p.NickName == nick);
        GameObject avatar = NetworkSide.Instantiate(player, "Player", position, Quaternion.identity);
        player.SetCustomProperties(new Hashtable { { "IsDead", false } });
        return avatar;
    }

    // PUN's serialization: the observed components of a view write one stream, which the same components of
    // another client's copy read in the same order
    protected static void Serialize(Component from, Component to)
    {
        PhotonStream stream = new PhotonStream(true, null);
        foreach (IPunObservable observed in from.GetComponents<IPunObservable>())
        {
            observed.OnPhotonSerializeView(stream, default);
        }
        PhotonStream received = new PhotonStream(false, stream.ToArray());
        foreach (IPunObservable observed in to.GetComponents<IPunObservable>())
        {
            observed.OnPhotonSerializeView(received, default);
        }
    }

    // Picks up the weapon in front of the local player, then lets the equip animation end
    protected static ReacastWeapon PickUp()
    {
        ReacastWeapon weapon = Object.FindObjectsOfType<ReacastWeapon>().First();
        Run("F", "wait 3");
        return weapon;
    }
}
