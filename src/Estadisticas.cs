using TMPro;
using UnityEngine;

// Runs before the units' movement scripts, so their Start reads the values copied from persona.
[DefaultExecutionOrder(-1)]
public class Estadisticas : MonoBehaviour
{
    [Header("Stats básicos")]
    public int vida = 10;
    public int daño = 5;
    public int magico;
    [Header("Atributo activo")]
    public string atributo;
    public Personaje persona;
    public TextMeshPro Text_vida;
    public TextMeshPro Text_Daño;

        /// <summary>
        /// Copies the values from persona once; later changes to persona do not reach this unit.
        /// </summary>
        public void Start()
        {
        vida = persona.vida;
        daño = persona.dano;
        magico = persona.magico;
        atributo = persona.atributo;
    }
        public void Update()
    {
        Text_vida.text = vida.ToString();
        Text_Daño.text = daño.ToString();
    }
}
