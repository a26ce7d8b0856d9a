using System.Collections;
using UnityEngine;

/// <summary>
/// Poison shot: flies like BalaNormal and poisons the first opposing unit it touches, which then
/// loses one vida every second until danio points are taken.
/// </summary>
public class BalaVeneno : MonoBehaviour
{
    public int danio;
    public string tagDeInicio;
    public float velocidad = 10f;

    void Update()
    {
        transform.position = transform.position + transform.forward * (velocidad * Time.deltaTime);
    }

    void OnCollisionEnter(Collision collision)
    {
        Estadisticas stats = collision.gameObject.GetComponent<Estadisticas>();

        if (stats == null || collision.gameObject.CompareTag(tagDeInicio))
            return;

        // The poison runs on the unit itself, so it ends when the unit is destroyed.
        stats.StartCoroutine(Envenenar(stats, danio));
        Destroy(this.gameObject);
    }

    static IEnumerator Envenenar(Estadisticas stats, int puntos)
    {
        for (int i = 0; i < puntos; i++)
        {
            yield return new WaitForSeconds(1f);
            stats.vida -= 1;
        }
    }
}
