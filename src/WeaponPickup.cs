/*
 * Holds a weapon prefab reference and a helper that puts an object and its descendants on one
 * layer.
 */
using UnityEngine;

public class WeaponPickup : MonoBehaviour
{
    public ReacastWeapon weaponFab; //Prefab
    private void SetLayerRecursively(GameObject obj, int newLayer) {

        //Condition
        if(obj == null){ return; }

        //Changement du calque GameObject
        obj.layer = newLayer;

        //Parentage des enfants
        foreach(Transform t in obj.transform){
            
            // Children named HitEffect, with their subtrees, keep their layer.
            if(t != null && t.name != "HitEffect") {
                 SetLayerRecursively(t.gameObject, newLayer);
            }
        }
    }
}
