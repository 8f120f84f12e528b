/*
 * Turns its object every frame to face an assigned target, leaving the rotation unchanged when no
 * target is set or the target is within 0.1 units, since the check compares squared length against
 * 0.01.
 */
using UnityEngine;

/// <summary>
/// Rotates the character toward an object "aim target".  It is useful for aiming a weapon toward the point of aim target.
/// </summary>
public class PointAtAimTarget : MonoBehaviour
{
    /// <summary>
    /// This object represents the aim target.  We always point toeards this
    /// </summary>
    [Tooltip("This object represents the aim target.  We always point toeards this")]
    public Transform AimTarget;
    // Update is called once per frame
    void Update()
    {
        if (AimTarget == null)
        {
            return;
        }
        Vector3 toAimTarget = (AimTarget.position - transform.position);
        //if the target is too close to the player, don't rotate toward the target.
        //this is to prevent the rotation from shaking when the AimTarget is extremely close.
        if (toAimTarget.sqrMagnitude > 0.01f)
        {
            // LookRotation uses world up here, so the object also pitches toward targets above or
            // below it.
            transform.rotation = Quaternion.LookRotation(toAimTarget);
        }
    }
}
