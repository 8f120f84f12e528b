/*
 * Runs one match's round logic on each client. It tracks which players are dead through the
 * "IsDead" custom property, shows the alive count and a kill feed, decides a winner or a draw, and
 * sends everyone back to the Lobby after a countdown. A death starts when Health calls
 * OnPlayerDeath, which stores the victim and killer view IDs and sets the victim's property
 * through SetPlayerState. The resulting property update then drives the kill feed, the victim's
 * place and CheckForWinner. Most state changes run only where this object's photonView is owned,
 * so the owning client decides outcomes and the others display them.
 */
using System.Collections;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameplayManager : MonoBehaviourPunCallbacks
{
    public GameObject winUI;
    public TextMeshProUGUI victoryText;
    public float countdownTime = 10f;
    public TextMeshProUGUI countdownText;
    public TextMeshProUGUI alivePlayersText;
    public TextMeshProUGUI killFeed;
    /// <summary>
    /// Stays false until OnPlayerDeath records a death on the owner, so CheckForWinner cannot end a
    /// match before anyone has died.
    /// </summary>
    private bool canEnd = false;
    private Coroutine fadeOutKillFeedCoroutine;
    /// <summary>
    /// Number of players whose IsDead is false, recomputed by UpdateAlivePlayersUI. The victim's
    /// place is this value plus one.
    /// </summary>
    public int aliveCount;
    /// <summary>
    /// Only the owner sets these IDs in OnPlayerDeath. They are cleared to 0 after the kill feed is
    /// sent, so each death is reported once.
    /// </summary>
    public int victimViewID;
    public int killerViewID;

    void Start()
    {
        // Lets a LoadLevel call by the master client move every client to the same scene.
        PhotonNetwork.AutomaticallySyncScene = true;

        // Registers itself so Health can find it, then borrows the UI references from GameManager.
        // GameManager.Instance must already exist when this Start runs.
        GameManager.Instance.gameplayManager = this;

        winUI = GameManager.Instance.winUi;
        victoryText = GameManager.Instance.victoryText;
        countdownText = GameManager.Instance.countdownText;
        alivePlayersText = GameManager.Instance.alivePlayersText;
        killFeed = GameManager.Instance.killFeed;

        winUI.SetActive(false);
        victoryText.gameObject.SetActive(false);

        // Every client marks its own player alive. UpdateAlivePlayersUI counts only players that
        // have this key, so a player without it is left out of the alive count.
        Hashtable hash = new Hashtable
        {
            { "IsDead", false }
        };
        PhotonNetwork.LocalPlayer.SetCustomProperties(hash);
        if (photonView.IsMine)
        {
            // Buffered, so players who join later also replay this alive state.
            photonView.RPC("SetPlayerState", RpcTarget.AllBuffered, PhotonNetwork.LocalPlayer, false);
        }
        UpdateAlivePlayersUI();
    }

    /// <summary>
    /// Called on every client for any player's property change; only changes to IsDead matter here.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (changedProps.ContainsKey("IsDead"))
        {
            UpdateAlivePlayersUI();
            PhotonView victim = PhotonView.Find(victimViewID);
            PhotonView killer = PhotonView.Find(killerViewID);
            // Runs only when both IDs resolve to existing views, which needs the IDs that
            // OnPlayerDeath stored.
            if (victim && killer)
            {
                var nickVictim = victim.Owner.NickName;
                var nickKiller = killer.Owner.NickName;
                photonView.RPC("UpdateKillFeed", RpcTarget.All, nickKiller, nickVictim);
                // aliveCount already excludes the victim, so with 3 players alive after the death
                // the victim is told place 4.
                victim.RPC("FindPlace", RpcTarget.All, aliveCount + 1);
                victimViewID = killerViewID = 0;
            }
            if (photonView.IsMine)
            {
                // Only the owner asks for the check, and CheckForWinner again acts only on the
                // owner.
                photonView.RPC("CheckForWinner", RpcTarget.AllBuffered);
            }
        }
    }

    [PunRPC]
    public void UpdateKillFeed(string killerName, string victimName)
    {
        // Форматируем строку с информацией об убийстве
        string killInfo = $"<color=green>{EscapeRichText(killerName)}</color> убил <color=red>{EscapeRichText(victimName)}</color>";

        // Устанавливаем размер шрифта и цвет для новой строки убийства
        killFeed.fontSize = 12;
        // Resetting to white at full alpha undoes any fade left over from an earlier
        // FadeOutKillFeed.
        killFeed.color = Color.white;

        // Добавляем информацию об убийстве в конец текущего содержимого фида убийств
        killFeed.text = killInfo + "\n" + killFeed.text;

        // Запускаем корутину для плавного исчезновения фида убийств
        if (fadeOutKillFeedCoroutine != null)
        {
            // Stopping the old fade restarts the 3-second hold with every new kill.
            StopCoroutine(fadeOutKillFeedCoroutine);
        }
        fadeOutKillFeedCoroutine = StartCoroutine(FadeOutKillFeed());
    }


    /// <summary>
    /// Wraps each '&lt;' in TextMeshPro noparse tags so a nickname shows literally instead of being
    /// read as markup. A null name returns null.
    /// </summary>
    private static string EscapeRichText(string text)
    {
        return text?.Replace("<", "<noparse><</noparse>");
    }

    /// <summary>
    /// Waits 3 seconds, then fades the feed's alpha toward 0 over 2 seconds. The text itself is
    /// kept and shows again at full colour on the next kill.
    /// </summary>
    private IEnumerator FadeOutKillFeed()
    {
        yield return new WaitForSeconds(3f);

        float fadeDuration = 2f;
        float elapsedTime = 0f;
        Color startColor = killFeed.color;
        Color targetColor = new Color(startColor.r, startColor.g, startColor.b, 0f);

        while (elapsedTime < fadeDuration)
        {
            killFeed.color = Color.Lerp(startColor, targetColor, elapsedTime / fadeDuration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Counts only players that have IsDead set to false. For example, 4 players with one dead and
    /// one lacking the key gives 2.
    /// </summary>
    private void UpdateAlivePlayersUI()
    {
        aliveCount = PhotonNetwork.PlayerList.Count(player => player.CustomProperties.ContainsKey("IsDead") && !(bool)player.CustomProperties["IsDead"]);
        alivePlayersText.text = $"{aliveCount}";
    }

    /// <summary>
    /// The dying player's Health calls this buffered on every client, but only the owner records
    /// the IDs and allows the match to end.
    /// </summary>
    [PunRPC]
    public void OnPlayerDeath(int playerViewID, int killerID)
    {
        if (photonView.IsMine)
        {
            victimViewID = playerViewID;
            killerViewID = killerID;
            canEnd = true;
            var deadPlayerView = PhotonView.Find(playerViewID);
            // Resolves the dying avatar's owner so the property is set on the Player and not on
            // the view.
            var playerOwner = deadPlayerView.Owner;
            photonView.RPC("SetPlayerState", RpcTarget.AllBuffered, playerOwner, true);
        }
    }

    /// <summary>
    /// Photon serializes the Player argument. Only the owner writes the property, and the change
    /// comes back to all clients through OnPlayerPropertiesUpdate.
    /// </summary>
    [PunRPC]
    private void SetPlayerState(Player player, bool state)
    {
        if(photonView.IsMine)
        {
            Hashtable hash = new Hashtable
        {
            { "IsDead", state }
        };
            player.SetCustomProperties(hash);
        }
    }

    /// <summary>
    /// Exactly one alive player means a win, none means a draw, and two or more let play continue.
    /// </summary>
    [PunRPC]
    private void CheckForWinner()
    {
        {
            if (photonView.IsMine)
            {
                // Проверяем, остался ли только один живой игрок
                var alivePlayers = new System.Collections.Generic.List<Player>();

                foreach (var player in PhotonNetwork.PlayerList)
                {
                    if (player.CustomProperties.ContainsKey("IsDead") && !(bool)player.CustomProperties["IsDead"])
                    {
                        alivePlayers.Add(player);
                    }
                }
                if(canEnd)
                {
                    if (alivePlayers.Count == 1)
                    {
                        // Объявляем победителя
                        Player winner = alivePlayers[0];
                        photonView.RPC("AnnounceVictory", RpcTarget.All, winner);
                        photonView.RPC("StartCountdownAndReturnToLobby", RpcTarget.All);
                    }
                    else if (alivePlayers.Count == 0)
                    {
                        photonView.RPC("AnnounceDraw", RpcTarget.All);
                        photonView.RPC("StartCountdownAndReturnToLobby", RpcTarget.All);
                    }
                }
            }
        }
    }

    [PunRPC]
    private void AnnounceVictory(Player winner)
    {
        StartCoroutine(AnnounceVictoryCoroutine(winner));
    }

    /// <summary>
    /// Shows the win panel, then fades the message in from alpha 0 to 1 over one second. If the
    /// nickname is null, a fixed fallback word is used instead.
    /// </summary>
    private IEnumerator AnnounceVictoryCoroutine(Player winner)
    {
        winUI.SetActive(true);
        victoryText.gameObject.SetActive(true);

        // Устанавливаем текст для победы
        string winnerName = winner.NickName ?? "Ничья";
        victoryText.text = EscapeRichText(winnerName) + " победил!";

        // Устанавливаем цвет текста для плавного появления
        Color initialTextColor = victoryText.color;
        Color targetTextColor = initialTextColor;
        targetTextColor.a = 1f; // Устанавливаем конечное значение альфа-канала

        victoryText.color = new Color(initialTextColor.r, initialTextColor.g, initialTextColor.b, 0f);
        initialTextColor.a = 0f; // the fade starts from transparent

        float elapsedTime = 0f;
        float fadeDuration = 1f; // Продолжительность плавного изменения (в секундах)

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;

            // Плавно изменяем цвет текста на основе прошедшего времени
            victoryText.color = Color.Lerp(initialTextColor, targetTextColor, elapsedTime / fadeDuration);

            yield return null;
        }
    }

    [PunRPC]
    private void AnnounceDraw()
    {
        StartCoroutine(AnnounceDrawCoroutine());
    }

    /// <summary>
    /// Same one-second fade-in as the victory message, but with a fixed no-survivors text.
    /// </summary>
    private IEnumerator AnnounceDrawCoroutine()
    {
        winUI.SetActive(true);
        victoryText.gameObject.SetActive(true);

        // Устанавливаем текст для ничьей
        victoryText.text = "Никто не выжил!";

        // Устанавливаем цвет текста для плавного появления
        Color initialTextColor = victoryText.color;
        Color targetTextColor = initialTextColor;
        targetTextColor.a = 1f; // Устанавливаем конечное значение альфа-канала

        victoryText.color = new Color(initialTextColor.r, initialTextColor.g, initialTextColor.b, 0f);
        initialTextColor.a = 0f; // the fade starts from transparent

        float elapsedTime = 0f;
        float fadeDuration = 1f; // Продолжительность плавного изменения (в секундах)

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;

            // Плавно изменяем цвет текста на основе прошедшего времени
            victoryText.color = Color.Lerp(initialTextColor, targetTextColor, elapsedTime / fadeDuration);

            yield return null;
        }
    }

    [PunRPC]
    private void StartCountdownAndReturnToLobby()
    {
        StartCoroutine(StartCountdownCoroutine());
    }
    
    /// <summary>
    /// Counts countdownTime down by frame time and shows the seconds rounded up. With 10, a
    /// remaining 9.98 shows 10 and 0.4 shows 1.
    /// </summary>
    private IEnumerator StartCountdownCoroutine()
    {
        // Активируем текст обратного отсчета
        countdownText.gameObject.SetActive(true);

        float currentTime = countdownTime;

        while (currentTime > 0)
        {
            countdownText.fontSize = 12;
            countdownText.text = string.Format("Возвращение в лобби через: <color=green>{0}</color>", Mathf.Ceil(currentTime));
            currentTime -= Time.deltaTime;
            yield return null;
        }

        // Only the owner triggers the scene change, so it happens once.
        if (photonView.IsMine)
        {
            photonView.RPC("LoadLobbyScene", RpcTarget.All);
        }
    }

    [PunRPC]
    private void LoadLobbyScene()
    {
        // Only the owner destroys the manager over the network and loads Lobby. With
        // AutomaticallySyncScene, the other clients follow when the owner is the master client.
        if (photonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
            PhotonNetwork.LoadLevel("Lobby");
        }
    }

    /// <summary>
    /// Marks a joining player alive. Every client that has this object runs this for the same new
    /// player.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        Hashtable hash = new Hashtable
        {
            { "IsDead", false }
        };
        newPlayer.SetCustomProperties(hash);
    }

    /// <summary>
    /// A leaving player may have been the last opponent, so the win check runs again. The leaver's
    /// avatar is looked up by the object name nickname plus "(Clone)".
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        photonView.RPC("CheckForWinner", RpcTarget.AllBuffered);
        GameObject clonedGameObject = GameObject.Find(otherPlayer.NickName + "(Clone)");
        if (clonedGameObject != null)
        {
            PhotonNetwork.Destroy(clonedGameObject);
        }
    }

    /// <summary>
    /// Leaves the room and loads Menu in the same call, without waiting for the leave callback.
    /// </summary>
    public void DisconnectLocalPlayer()
    {
        PhotonNetwork.LeaveRoom(); // Покидаем комнату
        SceneManager.LoadScene("Menu");
    }
}
