/*
 * Replicates animator commands for a networked avatar. The owning client calls SetAnimation, which
 * stores a numeric command, an index and a flag and applies them locally. OnPhotonSerializeView
 * then streams that last command to the other clients, which replay it on their rigController. A
 * remote copy acts only when the received triple differs from the one it stored, so each command
 * fires once even though it is sent every tick.
 */
using Photon.Pun;
using UnityEngine;
using TMPro;

public class AnimationSync : MonoBehaviourPun, IPunObservable
{
    public Animator rigController;
    /// <summary>
    /// Last command code sent or applied. It starts at 0 and 0 matches no case in PlayAnimation, so
    /// the initial stream of 0, -1, false changes nothing on remote copies.
    /// </summary>
    private int animationSync;
    private int animationIndex = -1;
    private bool animationBoolean;
    /// <summary>
    /// Hashed once, so the sprint bool is set by id and not looked up by string on every call.
    /// </summary>
    private int isSprintingParam = Animator.StringToHash("isSprinting");

    public bool isHolstered;

    /// <summary>
    /// The write and read branches must keep the same order: code, index, flag.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(animationSync);
            stream.SendNext(animationIndex);
            stream.SendNext(animationBoolean);
        }
        else
        {
            int code = (int)stream.ReceiveNext();
            int index = (int)stream.ReceiveNext();
            bool boolean = (bool)stream.ReceiveNext();
            // The stream repeats the last change until the next one, which is played only once
            if (code != animationSync || index != animationIndex || boolean != animationBoolean)
            {
                animationSync = code;
                animationIndex = index;
                animationBoolean = boolean;
                PlayAnimation(code, index, boolean);
            }
        }
    }

    /// <summary>
    /// Only the owner issues commands; remote copies change only through the stream. For example,
    /// SetAnimation(6, 2) sets weapon_index to 2 here and then on each remote copy. Sending the
    /// same triple twice in a row reaches remote copies only once.
    /// </summary>
    public void SetAnimation(int animationCode, int index = -1, bool boolean = false)
    {
        if (!photonView.IsMine)
            return;
        animationSync = animationCode;
        animationIndex = index;
        animationBoolean = boolean;
        PlayAnimation(animationCode, index, boolean);
    }

    private void PlayAnimation(int animationCode, int index = -1, bool boolean = false)
    {
        switch (animationCode)
        {
            case 1:
                rigController.SetBool("holster_weapon", true);
                break;
            case 2:
                rigController.SetBool("holster_weapon", false);
                break;
            case 3:
                rigController.SetTrigger("switch_weapon");
                break;
            case 4:
                rigController.SetTrigger("reload_weapon");
                break;
            case 5:
                rigController.SetTrigger("weapon_unarmed");
                break;
            case 6:
                rigController.SetInteger("weapon_index", index);
                break;
            case 7:
                // Clearing the trigger first drops any pending equip, so one equip plays per call.
                rigController.ResetTrigger("equip");
                rigController.SetTrigger("equip");
                break;
            case 8:
                rigController.SetBool(isSprintingParam, boolean);
                break;
            case 9:
                rigController.ResetTrigger("reload_weapon");
                break;
            case 10:
                rigController.SetBool("isClipping", boolean);
                break;
            case 11:
                // Reads instead of writes: copies the animator's holster flag into isHolstered.
                isHolstered = rigController.GetBool("holster_weapon");
                break;

        }
    }
}
