/*
 * Controls an allied unit through the Estadisticas on the same object. Start applies a one-time
 * attribute effect: either a random bonus to vida or daño, or projectiles launched from Firepoint.
 * Every frame the unit picks a target and walks straight at it: an object tagged tagEnemigo, or
 * else the tagPortalEnemigo portal. Touching an enemy starts a single Atacar loop that settles
 * elemental advantage, or otherwise trades damage on both Estadisticas until one side falls or
 * contact ends.
 */
using System.Collections;
using UnityEngine;

public class MovimientoAmigo : MonoBehaviour
{
    public float velocidad = 3f;
    public float tiempoDeAtaque = 0.5f;
    public string tagEnemigo = "Enemigo";
    public string tagPortalEnemigo = "PortalEnemigo";
    private Transform objetivo;
    private Estadisticas stats;
    private Estadisticas statsObjetivo;
    private Coroutine ataqueCoroutine;
    public AudioSource ataque;
    public GameObject magnetismo;
    public GameObject Tirador;
    public GameObject Veneno;
    public Transform Firepoint;


    void Start()
    {
        stats = GetComponent<Estadisticas>();
        if(stats.atributo == "Tank")
        {
            // Random.Range with ints excludes its upper bound, so magico 5 adds 0 to 4 and magico
            // 0 adds nothing.
            stats.vida = stats.vida + Random.Range(0,stats.magico);
        }else if(stats.atributo == "Killer"){
            stats.daño = stats.daño + Random.Range(0, stats.magico);
        }else if (stats.atributo == "Darkness")
        {
            stats.daño = stats.daño + Random.Range(0, stats.magico);
        }else if (stats.atributo == "Magnetism")
        {
      
            // Create bullet
            GameObject B_instancia = Instantiate(magnetismo, Firepoint.transform.position + Firepoint.transform.forward * 1.5f, Firepoint.transform.rotation);
            // The projectile, spawned 1.5 units in front of Firepoint, receives the full magico as
            // danio and this object's tag as tagDeInicio.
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
    /// Fires two Tirador projectiles one second apart; each carries half of magico with integer
    /// division, so magico 7 gives 3 per shot.
    /// </summary>
    IEnumerator DisparoShooter()
    {
       

        // Create bullet
        GameObject B_instancia = Instantiate(Tirador, Firepoint.transform.position + Firepoint.transform.forward * 1.5f, Firepoint.transform.rotation);
        B_instancia.GetComponent<BalaNormal>().danio = stats.magico/2;
        B_instancia.GetComponent<BalaNormal>().tagDeInicio = this.gameObject.tag;
        yield return new WaitForSeconds(1f);
        // Create bullet
        GameObject B_instancia2 = Instantiate(Tirador, Firepoint.transform.position + Firepoint.transform.forward * 1.5f, Firepoint.transform.rotation);
        B_instancia2.GetComponent<BalaNormal>().danio = stats.magico/2;
        B_instancia2.GetComponent<BalaNormal>().tagDeInicio = this.gameObject.tag;

    }

    void Update()
    {
        BuscarObjetivo();

        // MoveTowards advances at most velocidad units per second and stops exactly on the target
        // instead of overshooting.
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
    /// FindGameObjectWithTag returns one object with the tag, not the nearest. When neither tag is
    /// found, objetivo keeps its last Transform; once that object is destroyed, Unity's null
    /// comparison stops the movement in Update.
    /// </summary>
    void BuscarObjetivo()
    {
        // Buscar primero personajes
        GameObject objetivoGO = GameObject.FindGameObjectWithTag(tagEnemigo);

        if (objetivoGO != null)
        {
            objetivo = objetivoGO.transform;
            return;
        }

        // Si no hay personajes, buscar portal
        GameObject portal = GameObject.FindGameObjectWithTag(tagPortalEnemigo);

        if (portal != null)
        {
            objetivo = portal.transform;
        }
    }

    // ==================================================================
    // ===================== COLISIÓN Y DAÑO ============================
    // ==================================================================

    void OnCollisionEnter(Collision collision)
    {
        if (!collision.gameObject.CompareTag(tagEnemigo))
            return;

        statsObjetivo = collision.gameObject.GetComponent<Estadisticas>();

        if (statsObjetivo == null)
            return;

        // Only one attack loop runs at a time. A second enemy touching meanwhile just replaces
        // statsObjetivo, and the running loop then strikes that one.
        if (ataqueCoroutine == null)
        {
            ataqueCoroutine = StartCoroutine(Atacar());
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (!collision.gameObject.CompareTag(tagEnemigo))
            return;

        // Any enemy leaving contact stops the loop and clears the target, even if another enemy is
        // still touching.
        if (ataqueCoroutine != null)
        {
            StopCoroutine(ataqueCoroutine);
            ataqueCoroutine = null;
        }

        statsObjetivo = null;
    }

    IEnumerator Atacar()
    {
        while (stats != null && statsObjetivo != null)
        {
            ataque.Play();
            // 🔥 PRIMERO comparamos atributos
            bool yoVenzo = AtributoVence(stats.atributo, statsObjetivo.atributo);
            bool objetivoVenze = AtributoVence(statsObjetivo.atributo, stats.atributo);

            // ✅ Tengo ventaja → destruyo directo
            if (yoVenzo && !objetivoVenze)
            {
                statsObjetivo.vida = 0;
                Destroy(statsObjetivo.gameObject);
                break;
            }

            // ❌ El otro tiene ventaja → yo soy destruido
            if (objetivoVenze && !yoVenzo)
            {
                stats.vida = 0;
                Destroy(this.gameObject);
                break;
            }

            // ⚔️ Empate → combate normal

            statsObjetivo.vida -= stats.daño;
            stats.vida -= statsObjetivo.daño;
            // Both hits land before either check, so one exchange can bring both sides to zero.
            // The target is checked first; if both fall, the loop breaks here and this unit's own
            // removal comes from the vida check in Update.
            if (statsObjetivo.vida <= 0)
            {
                Destroy(statsObjetivo.gameObject);
                break;
            }
            if (stats.vida <= 0)
            {
                Destroy(this.gameObject);
                break;
            }

            yield return new WaitForSeconds(tiempoDeAtaque);
        }

        // Reached after every break, including those that destroy this object, because Destroy
        // takes effect later in the frame.
        ataqueCoroutine = null;
    }

    /// <summary>
    /// Five elements each beat the next in a cycle: Water over Fire over Wind over Land over Energy
    /// over Water. Light also beats Darkness, in one direction only; every other pair returns
    /// false.
    /// </summary>
    bool AtributoVence(string atacante, string defensor)
    {
        if (atacante == "Water" && defensor == "Fire") return true;
        if (atacante == "Fire" && defensor == "Wind") return true;
        if (atacante == "Wind" && defensor == "Land") return true;
        if (atacante == "Land" && defensor == "Energy") return true;
        if (atacante == "Energy" && defensor == "Water") return true;
        if (atacante == "Light" && defensor == "Darkness") return true;

        return false;
    }
}
