using UnityEngine;

/// <summary>
/// Holds the scene's ally and enemy unit objects and the level; the enemy portal's fall moves on to
/// the next level and shows the victory screen.
/// </summary>
public class ScreenManager : MonoBehaviour
{
    [Header("Unidades en escena")]
    public GameObject objetoinstanciado;
    public GameObject enemigoinstanciado;
    [Header("Nivel")]
    public int nivel = 1;
    public GameObject victoria;

    public void ganar()
    {
        nivel++;
        victoria.SetActive(true);
    }
}
