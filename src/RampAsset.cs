using UnityEngine;

/// <summary>
/// Data-only asset. CreateAssetMenu lets it be created from the Assets create menu.
/// </summary>
[CreateAssetMenu]
public class RampAsset : ScriptableObject
{
    // a créer dans le Proje et sauvegarder dans Asset :)
    
    //Initialisation
    public bool up;
    public Gradient gradient = new Gradient();
    public int size = 16;
    public bool overwriteExisting = true;
}
