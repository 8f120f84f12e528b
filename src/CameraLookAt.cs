using UnityEngine;
using UnityEngine.Animations;

public class CameraLookAt : MonoBehaviour
{
    ParentConstraint parentConstraint;
    // OffSets para ajustar la rotación de la cámara y orientarla hacia el personaje
    // Utilizar OffSets para seleccionar entre modo hombro izquierdo o derecho
    [SerializeField] Vector3 offsetPosition1;
    [SerializeField] Vector3 offsetPosition2;

    // Instancia de la clase para aplicar el patrón singleton
    public static CameraLookAt Instance { get; private set; }

    /// <summary>
    /// Only the first instance survives and is kept across scene loads. Any later copy destroys its
    /// whole GameObject, so that object should carry nothing else that must keep running.
    /// </summary>
    private void Awake()
    {
        // Aplicar singleton
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Needs a ParentConstraint with at least one source on this same object, because SetOffset
        // reads source index 0.
        parentConstraint = GetComponent<ParentConstraint>();
        SetOffsetToPosition1();
    }

    // Método para ajustar el offset a los valores de la posición 1
    public void SetOffsetToPosition1()
    {
        SetOffset(offsetPosition1);
    }

    // Método para ajustar el offset a los valores de la posición 2
    public void SetOffsetToPosition2()
    {
        SetOffset(offsetPosition2);
    }

    // Método para ajustar el offset
    void SetOffset(Vector3 offset)
    {
        ConstraintSource sourceCopy = parentConstraint.GetSource(0);
        parentConstraint.SetTranslationOffset(0, offset);
        parentConstraint.SetSource(0, sourceCopy); // Actualiza el constraint
    }
}
