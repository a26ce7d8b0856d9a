using System.Collections;
using UnityEngine;

/// <summary>
/// Poison shot: flies like BalaNormal, and the opposing unit it touches loses one vida every second
/// until danio points are taken.
/// </summary>
public class BalaVeneno : BalaNormal
{
    protected override void Impactar(Estadisticas stats)
    {
        // The poison runs on the unit itself, so it ends when the unit is destroyed.
        stats.StartCoroutine(Envenenar(stats, danio));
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
