/*
 * Enemy counterpart of the allied movement script, with the same Start attribute effects and the
 * same chase logic, targeting tagAmigo and tagPortalAmigo instead. It has no collision handlers,
 * so contact fights are run by the allied unit's Atacar, which lowers this unit's stats.vida
 * directly.
 */
using System.Collections;
using UnityEngine;

public class MovimientoEnemigo : MonoBehaviour
{
    public float velocidad = 3f;
    public string tagAmigo = "Amigo";
    public string tagPortalAmigo = "PortalAmigo";
    private Transform objetivo;
    /// <summary>
    /// Public, but Start overwrites it with the Estadisticas on the same object.
    /// </summary>
    public Estadisticas stats;
    public GameObject magnetismo;
    public GameObject Tirador;
    public GameObject Veneno;
    public Transform Firepoint;
    public void Start()
    {
        
            stats = GetComponent<Estadisticas>();
        Debug.Log("?");
            if (stats.atributo == "Tank")
            {
                // Integer Random.Range excludes the upper bound: magico 4 adds 0 to 3.
                stats.vida = stats.vida + Random.Range(0,stats.magico);
            }
            else if (stats.atributo == "Killer")
            {
                stats.daño = stats.daño + Random.Range(0, stats.magico);
            }else if (stats.atributo == "Darkness")
            {
                stats.daño = stats.daño + Random.Range(0, stats.magico);
            }
        else if (stats.atributo == "Magnetism")
        {


            // Create bullet
            GameObject B_instancia = Instantiate(magnetismo, Firepoint.transform.position + Firepoint.transform.forward * 1.5f, Firepoint.transform.rotation);
            // The projectile is placed 1.5 units ahead of Firepoint; danio is the full magico and
            // tagDeInicio is this enemy's tag.
            B_instancia.GetComponent<BalaNormal>().danio = stats.magico;
            B_instancia.GetComponent<BalaNormal>().tagDeInicio = this.gameObject.tag;
        }
        else if (stats.atributo == "Shooter")
        {
            StartCoroutine(DisparoShooter());
          
        }
        else if (stats.atributo == "Poison")
        {

            // Create bullet
            GameObject B_instancia = Instantiate(Veneno, Firepoint.transform.position + Firepoint.transform.forward * 1.5f, Firepoint.transform.rotation);
            B_instancia.GetComponent<BalaVeneno>().danio = stats.magico;
            B_instancia.GetComponent<BalaVeneno>().tagDeInicio = this.gameObject.tag;
        }


    }

    /// <summary>
    /// Two shots one second apart, each with magico / 2 rounded down, so magico 5 gives 2 per shot.
    /// </summary>
    IEnumerator DisparoShooter()
    {


        // Create bullet
        GameObject B_instancia = Instantiate(Tirador, Firepoint.transform.position + Firepoint.transform.forward * 1.5f, Firepoint.transform.rotation);
        B_instancia.GetComponent<BalaNormal>().danio = stats.magico / 2;
        B_instancia.GetComponent<BalaNormal>().tagDeInicio = this.gameObject.tag;
        yield return new WaitForSeconds(1f);
        // Create bullet
        GameObject B_instancia2 = Instantiate(Tirador, Firepoint.transform.position + Firepoint.transform.forward * 1.5f, Firepoint.transform.rotation);
        B_instancia2.GetComponent<BalaNormal>().danio = stats.magico / 2;
        B_instancia2.GetComponent<BalaNormal>().tagDeInicio = this.gameObject.tag;

    }
    void Update()
    {
        BuscarObjetivo();

        // Steps at most velocidad units per second toward the target without overshooting.
        if (objetivo != null)
        {
            // Movimiento
            transform.position = Vector3.MoveTowards(
                transform.position,
                objetivo.position,
                velocidad * Time.deltaTime
            );
        }

        // Verificar si este personaje murió
        if (stats != null && stats.vida <= 0)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Allied units take priority; the allied portal is chased only when no object tagged tagAmigo
    /// exists, and objetivo keeps its last value if neither is found.
    /// </summary>
    void BuscarObjetivo()
    {
        // Buscar primero personajes
        GameObject objetivoGO = GameObject.FindGameObjectWithTag(tagAmigo);

        if (objetivoGO != null)
        {
            objetivo = objetivoGO.transform;
            return;
        }

        // Si no hay personajes, buscar portal
        GameObject portal = GameObject.FindGameObjectWithTag(tagPortalAmigo);

        if (portal != null)
        {
            objetivo = portal.transform;
        }
    }
}
