/*
 * Plain data holder for a unit's name, stats, attribute, descriptors and ID_Tripo.
 */
using UnityEngine;

public class Personaje : MonoBehaviour
{
    public string nombre;
    public int vida;
    public int dano;
    public int magico;
    public string atributo;
    public string adjetivo;
    public string sujeto;
    public string ID_Tripo;
}
