using UnityEngine;

/// <summary>
/// Shot that flies along its forward and takes danio from the first unit of another tag it touches.
/// </summary>
public class BalaNormal : MonoBehaviour
{
    public int danio;
    public string tagDeInicio;
    public float velocidad = 10f;

    protected void Update()
    {
        transform.position = transform.position + transform.forward * (velocidad * Time.deltaTime);
    }

    protected void OnCollisionEnter(Collision collision)
    {
        Estadisticas stats = collision.gameObject.GetComponent<Estadisticas>();

        // Anything that is not a unit, or is of the shooter's side, is passed through.
        if (stats == null || collision.gameObject.CompareTag(tagDeInicio))
            return;

        Impactar(stats);
        Destroy(this.gameObject);
    }

    protected virtual void Impactar(Estadisticas stats)
    {
        stats.vida -= danio;
    }
}
