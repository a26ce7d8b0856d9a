// The scene as Unity would load it: managers, Tripo plug-in, the two units, the shot prefabs and
// the portals, wired as in the Inspector. Used by the start and by the tests.
using System.Linq;
using TMPro;
using TripoForUnity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only a holder: Construir fills every field once, and callers reach the scene's parts through
/// these fields afterwards.
/// </summary>
public class Escena
{
    public PersonajesManager personajes;
    public Creacion creacion;
    public TripoRuntimeCore runtime;
    public DescargarRig rig;
    public ScreenManager pantallas;
    public Rotate decoracion;
    public GameObject amigo, enemigo;
    public Portals portalAmigo, portalEnemigo;

    /// <summary>
    /// Each name becomes one entry of tiposAmigos, and all twelve get the same ranges: vidaBase 10
    /// to vidaMax 15, danoBase 8 to danoMax 12, poderHabilidadBase 2 to poderHabilidadMax 6.
    /// </summary>
    static readonly string[] atributos = { "Tank", "Killer", "Darkness", "Magnetism", "Shooter", "Poison", "Water", "Fire", "Wind", "Land", "Energy", "Light" };

    /// <summary>Builds the scene; tripo is the address of the Tripo service.</summary>
    public static Escena Construir(string tripo)
    {
        // One task endpoint serves the runtime core, the model downloader and DescargarRig alike;
        // tripo must end in a slash, as Program's default does, since the path is appended with no
        // separator between.
        string tareas = tripo + "v2/openapi/task";
        var e = new Escena();
        var managers = new GameObject("Managers");
        e.pantallas = managers.AddComponent<ScreenManager>();
        // Starts inactive through Pantalla; Program later reads its activeSelf to tell a victory.
        e.pantallas.victoria = Pantalla("Victoria");

        e.personajes = managers.AddComponent<PersonajesManager>();
        e.personajes.ScreenManager = e.pantallas;
        e.personajes.tiposAmigos = atributos.Select(a => new PersonajesManager.StatsTipo
            { atributo = a, vidaBase = 10, vidaMax = 15, danoBase = 8, danoMax = 12, poderHabilidadBase = 2, poderHabilidadMax = 6 }).ToArray();
        e.personajes.sujetosAmigos = new[] { Sujeto("Cat", 2, 2, 1), Sujeto("Dog", 4, 1, 1), Sujeto("Robot", 5, 3, 0) };
        // The ally roster starts empty, so the first ally created sits at index 0; Program waits
        // for this array's Length to grow.
        e.personajes.amigos = new PersonajesManager.PersonajeData[0];
        // Each enemy gets its own empty prefab named after it, which Enemigo takes out of the
        // scene.
        e.personajes.enemigos = new[] { Enemigo("Goblin", 12, 8, 3, "Land"), Enemigo("Golem", 20, 6, 4, "Tank"), Enemigo("Arquero", 10, 6, 6, "Shooter") };

        var tripoGO = new GameObject("Tripo");
        e.runtime = tripoGO.AddComponent<TripoRuntimeCore>();
        e.runtime.endpoint = tareas;
        var ui = tripoGO.AddComponent<TripoSimpleUI_Manager>();
        ui.runtimeCore = e.runtime;

        var canvas = new GameObject("Canvas");
        Creacion c = e.creacion = managers.AddComponent<Creacion>();
        c.Texto_sujeto = canvas.AddComponent<TextMeshProUGUI>();
        c.Texto_Adjetivo = canvas.AddComponent<TextMeshProUGUI>();
        c.Texto_atributos = canvas.AddComponent<TextMeshProUGUI>();
        c.textoPreviewPrompt = canvas.AddComponent<TextMeshProUGUI>();
        // One InputField is both Creacion's promfinal and the Tripo UI manager's prompt field, so
        // the text set there is the prompt that OnTextToModelGenerate sends.
        c.promfinal = ui.promptInput = canvas.AddComponent<InputField>();
        // Both button fields hold the same Button, so Program's check of crear.interactable sees
        // whatever is set through either field.
        c.crear = c.crearbutton = canvas.AddComponent<Button>();
        c.person = e.personajes;
        c.ui_tripo = ui;
        c.runtime = e.runtime;
        c.descargar = managers.AddComponent<TripoModelDownloader>();
        c.descargar.url = tareas;
        e.rig = managers.AddComponent<DescargarRig>();
        e.rig.url = tareas;
        e.decoracion = new GameObject("Decoracion").AddComponent<Rotate>();
        // Program reads this object's forward after the run to report how far rotateY, 30, has
        // turned it.
        e.decoracion.rotateY = 30;

        // The three shot prefabs are built once and handed to both units, so ally and enemy share
        // the same templates.
        GameObject tirador = Bala<BalaNormal>("Tirador"), magnetismo = Bala<BalaNormal>("Magnetismo"), veneno = Bala<BalaVeneno>("Veneno");
        // The ally stands at z 2 facing +z and the enemy at z 18, turned 180°, facing −z: they are
        // 16 units apart, with each Firepoint aimed at the other, and each portal below stands 2
        // units behind its unit.
        e.amigo = e.pantallas.objetoinstanciado = Unidad("Amigo", "Modelo Amigo", 2, 0);
        var ma = e.amigo.AddComponent<MovimientoAmigo>();
        ma.Firepoint = e.amigo.transform.Find("Firepoint");
        (ma.Tirador, ma.magnetismo, ma.Veneno) = (tirador, magnetismo, veneno);
        ma.ataque = e.amigo.AddComponent<AudioSource>();
        e.enemigo = e.pantallas.enemigoinstanciado = Unidad("Enemigo", "Modelo Enemigo", 18, 180);
        var me = e.enemigo.AddComponent<MovimientoEnemigo>();
        me.Firepoint = e.enemigo.transform.Find("Firepoint");
        (me.Tirador, me.magnetismo, me.Veneno) = (tirador, magnetismo, veneno);

        // One inactive game-over screen is shared by both portals; Program reads its activeSelf to
        // tell a defeat.
        GameObject gameover = Pantalla("GameOver");
        e.portalAmigo = Portal("PortalAmigo", 0, 0, gameover, e.pantallas);
        e.portalEnemigo = Portal("PortalEnemigo", 20, 180, gameover, e.pantallas);
        return e;
    }

    static PersonajesManager.StatsSujeto Sujeto(string sujeto, int vida, int dano, int magico) =>
        new PersonajesManager.StatsSujeto { sujeto = sujeto, vidaBase = vida, danoBase = dano, poderHabilidadBase = magico };

    /// <summary>
    /// MakePrefab leaves the empty model prefab out of the scene, so it gets no frames and no
    /// contacts until something instantiates it.
    /// </summary>
    static PersonajesManager.PersonajeData Enemigo(string nombre, int vida, int dano, int magico, string atributo)
    {
        var modelo = new GameObject(nombre);
        Engine.MakePrefab(modelo);
        return new PersonajesManager.PersonajeData { nombreModelo = nombre, modeloPrefab = modelo, vida = vida, dano = dano, magico = magico, atributo = atributo };
    }

    static GameObject Pantalla(string nombre)
    {
        var pantalla = new GameObject(nombre);
        pantalla.SetActive(false);
        return pantalla;
    }

    static GameObject Bala<T>(string nombre) where T : Component, new()
    {
        var bala = new GameObject(nombre);
        bala.AddComponent<T>();
        // With radius 0.25 against a unit's default 0.5, a shot touches a unit when the centres
        // come within 0.75, and a portal (radius 1) within 1.25.
        bala.AddComponent<SphereCollider>().radius = 0.25f;
        Engine.MakePrefab(bala);
        return bala;
    }

    // Inactive until dressed; the Firepoint child faces the way the unit does.
    static GameObject Unidad(string tag, string modelo, float z, float giro)
    {
        var unidad = Colocar(tag, z, giro);
        // Kept inactive so none of its behaviours gets Start or Update before Program activates
        // it, which happens after UtilizarAmigo and CrearEnemigo have run.
        unidad.SetActive(false);
        var hijo = new GameObject(modelo);
        // false keeps a zero local position, so both children start at the unit's centre.
        hijo.transform.SetParent(unidad.transform, false);
        new GameObject("Firepoint").transform.SetParent(unidad.transform, false);
        var stats = unidad.AddComponent<Estadisticas>();
        // persona is the Personaje on the model child, not on the unit itself.
        stats.persona = hijo.AddComponent<Personaje>();
        stats.Text_vida = unidad.AddComponent<TextMeshPro>();
        stats.Text_Daño = unidad.AddComponent<TextMeshPro>();
        unidad.AddComponent<SphereCollider>();
        return unidad;
    }

    static Portals Portal(string tag, float z, float giro, GameObject gameover, ScreenManager manager)
    {
        var portal = Colocar(tag, z, giro).AddComponent<Portals>();
        portal.gameObject.AddComponent<SphereCollider>().radius = 1f;
        portal.text_vida_portal = portal.gameObject.AddComponent<TextMeshPro>();
        portal.gameover = gameover;
        portal.manager = manager;
        portal.victoria = portal.gameObject.AddComponent<AudioSource>();
        portal.derrota = portal.gameObject.AddComponent<AudioSource>();
        return portal;
    }

    static GameObject Colocar(string tag, float z, float giro)
    {
        // The same string is both the name and the tag, for example "PortalAmigo".
        var objeto = new GameObject(tag) { tag = tag };
        objeto.transform.position = new Vector3(0, 0, z);
        objeto.transform.rotation = Quaternion.Euler(0, giro, 0);
        return objeto;
    }
}
