/*
 * Passes each animation event name received by OnAnimationEvent on to every listener of a
 * serializable string UnityEvent.
 */
using UnityEngine;

[System.Serializable]
public class AnimationEvent : UnityEngine.Events.UnityEvent<string>
{
}
public class WeaponAnimationEvents : MonoBehaviour
{
    public AnimationEvent WeaponAnimationEvent = new AnimationEvent();
    public void OnAnimationEvent(string eventName) {
        WeaponAnimationEvent.Invoke(eventName);
    }
}
