/*
 * Portal with a health pool. An opposing unit that touches it deals half its daño and is
 * destroyed, and the hit that empties the pool triggers defeat or victory.
 */
using UnityEngine;
using TMPro;

public class Portals : MonoBehaviour
{
    public int vidaPortal;
    public TextMeshPro text_vida_portal;
    public GameObject gameover;
    public ScreenManager manager;
    public AudioSource victoria;
    public AudioSource derrota;
    public void InicializarVida(int vidaInicial)
    {
        vidaPortal = vidaInicial;
    }

    public void Update()
    {
        text_vida_portal.text = vidaPortal.ToString();
    }

    void OnCollisionEnter(Collision collision)
    {
        // The root is used so that a hit on a child collider still reads the unit's tag and
        // Estadisticas from the top of its hierarchy.
        Transform unidad = collision.transform.root;

        if (this.CompareTag("PortalAmigo") && unidad.CompareTag("Enemigo"))
        {
            AplicarDaño(unidad);
        }

        if (this.CompareTag("PortalEnemigo") && unidad.CompareTag("Amigo"))
        {
            AplicarDaño(unidad);
        }
    }

    void AplicarDaño(Transform unidad)
    {
        Estadisticas stats = unidad.GetComponent<Estadisticas>();

        if (stats == null)
        {
            Debug.LogWarning("La unidad no tiene Estadisticas");
            return;
        }

        bool enPie = vidaPortal > 0;
        // Integer division: daño 5 removes 2, and daño 1 removes nothing while still destroying
        // the unit below.
        vidaPortal -= (stats.daño/2);

        if(vidaPortal <= 0)
        {
            // Clamped so the display never shows a negative value.
            vidaPortal = 0;
            // The portal's own tag decides the outcome: losing the allied portal is defeat, the
            // enemy one victory; only the hit that brings it down decides it.
            if(enPie && this.gameObject.tag == "PortalAmigo")
            {
                perder();
            }else if (enPie && this.gameObject.tag == "PortalEnemigo")
            {
                ganar();
            }
            
        }

        Debug.Log($"{this.gameObject.name} recibe {stats.daño} de daño. Vida: {vidaPortal}");

        // The unit is consumed on every hit, even after the portal has reached zero.
        Destroy(unidad.gameObject);

        if (vidaPortal <= 0)
        {
            Debug.Log(this.gameObject.name + " destruido");
        }
    }

    public void ganar()
    {
        manager.ganar();
        victoria.Play();
    }

    public void perder()
    {
        gameover.SetActive(true);
        derrota.Play();

    }
}
