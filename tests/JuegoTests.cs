// One test for each job of the game, through the scene that escena/ builds, with the Tripo service
// stand-in in-process on a free port and a fresh persistent folder for each test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SharpGLTF.Schema2;
using UnityEngine;
using Xunit;

public class JuegoTests
{
    /// <summary>
    /// The service starts once, when the class is first used, and every test builds its scene
    /// against this one URL.
    /// </summary>
    static readonly string Tripo = IniciarTripo();

    static string IniciarTripo()
    {
        // Port 0 lets the operating system pick a free loopback port; the listener is stopped at
        // once so the service can bind that same port.
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/";
        libre.Stop();
        new TripoApi.TripoService(url).Start();
        return url;
    }

    static Escena Nueva()
    {
        Engine.Reset();
        // Each call creates a new temporary folder and sets it before Construir, so the files one
        // test saves never show up in another test's folder.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        return Escena.Construir(Tripo);
    }

    static void Segundos(float s)
    {
        // The loop runs the ceiling of s / Time.deltaTime frames because an int is compared to a
        // float; with a deltaTime of 0.02, Segundos(2) runs 100 frames.
        for (int i = 0; i < s / Time.deltaTime; i++) Engine.Frame();
    }

    static void Hasta(Func<bool> condicion)
    {
        // The condition is checked before each frame, so no frame runs if it already holds. After
        // 3000 frames the loop gives up quietly, and the caller's asserts then report the failure
        // instead of hanging.
        for (int i = 0; i < 3000 && !condicion(); i++) Engine.Frame();
    }

    static void Dar(GameObject unidad, string modelo, int vida, int dano, int magico, string atributo)
    {
        // The model is found by child name, so modelo must match the child's name exactly.
        Personaje p = unidad.transform.Find(modelo).GetComponent<Personaje>();
        (p.vida, p.dano, p.magico, p.atributo) = (vida, dano, magico, atributo);
        // The unit is activated only after its stats are set, so its scripts wake with these
        // values already in place.
        unidad.SetActive(true);
    }

    // The units of a fight; a unit given no attribute stays out.
    static Escena Pelea(string amigo, int vida = 10, int dano = 5, int magico = 0, string enemigo = null, int vidaE = 8, int danoE = 3)
    {
        Escena e = Nueva();
        if (amigo != null) Dar(e.amigo, "Modelo Amigo", vida, dano, magico, amigo);
        if (enemigo != null) Dar(e.enemigo, "Modelo Enemigo", vidaE, danoE, 0, enemigo);
        // One frame lets the activated units copy their stats before the test reads them.
        Engine.Frame();
        return e;
    }

    static Estadisticas Stats(GameObject unidad) => unidad.GetComponent<Estadisticas>();

    [Fact]
    public void CrearPersonaje_GuardaElAmigoYDescargaSuModelo()
    {
        Escena e = Nueva();
        Creacion c = e.creacion;
        (c.sujetoSeleccionado, c.adjetivoSeleccionado, c.atributoSeleccionado) = ("Cat", "Angry", "Fire");
        c.ActualizarTextos();
        Engine.Frame();
        // The create button turns interactable only after a frame once subject, adjective and
        // attribute are all chosen.
        Assert.True(c.crear.interactable);
        Assert.Equal("Fire", c.Texto_atributos.text);

        c.ConstruirPrompt();
        string glb = Path.Combine(Application.persistentDataPath, "Cat_Angry_Fire1.glb");
        // The file name is subject_adjective_attribute followed by 1.
        Hasta(() => File.Exists(glb));

        Assert.StartsWith("A Cat Angry with Fire effects.", c.promfinal.text);
        PersonajesManager.PersonajeData amigo = Assert.Single(e.personajes.amigos);
        Assert.Equal(("Cat_Angry_Fire1.glb", "Cat", "Angry", "Fire", e.runtime.id_modelo), (amigo.nombreModelo, amigo.sujeto, amigo.adjetivo, amigo.atributo, amigo.ID_Tripo));
        Assert.InRange(amigo.vida, 12, 17);
        Assert.InRange(amigo.dano, 10, 14);
        Assert.InRange(amigo.magico, 3, 7);
        Assert.Contains(e.runtime.id_modelo, File.ReadAllText(Path.Combine(Application.persistentDataPath, "amigos.json")));
        // The downloaded model holds a node named after the final prompt.
        Assert.Single(ModelRoot.Load(glb).LogicalNodes, n => n.Name == c.promfinal.text);

        // Clearing any one choice disables the create button again on the next frame.
        c.atributoSeleccionado = "";
        Engine.Frame();
        Assert.False(c.crear.interactable);
    }

    [Fact]
    public void CrearAmigo_SinTipoOSujetoNoGuarda_YStartCargaLoGuardado()
    {
        Escena e = Nueva();
        Engine.Frame();
        // Neither call is saved: Plasma fails the attribute check and Unicorn fails the subject
        // check. Neither call writes amigos.json.
        e.personajes.CrearAmigo("a.glb", "Angry", "Plasma", "Cat", "t0");
        e.personajes.CrearAmigo("a.glb", "Angry", "Fire", "Unicorn", "t0");
        Assert.Empty(e.personajes.amigos);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "amigos.json")));

        e.personajes.CrearAmigo("a.glb", "Angry", "Fire", "Dog", "t1");
        // The scene is rebuilt without calling Nueva, so the environment still points at this
        // test's folder and Start reads the amigos.json the Dog entry wrote.
        Engine.Reset();
        Escena otra = Escena.Construir(Tripo);
        Engine.Frame();
        Assert.Equal("t1", Assert.Single(otra.personajes.amigos).ID_Tripo);
    }

    [Fact]
    public void UtilizarAmigo_CopiaLaEntradaYCargaSuModelo()
    {
        Escena e = Nueva();
        e.personajes.amigos = new[] { new PersonajesManager.PersonajeData { nombreModelo = "m.glb", vida = 20, dano = 9, magico = 4, atributo = "Water" } };
        ModelRoot modelo = ModelRoot.CreateModel();
        modelo.UseScene("s").CreateNode("Nodo");
        modelo.SaveGLB(Path.Combine(Application.persistentDataPath, "m.glb"));
        Personaje p = e.amigo.transform.Find("Modelo Amigo").GetComponent<Personaje>();

        // Index 1 is past the single entry, so the character is left untouched.
        e.personajes.UtilizarAmigo(1);
        Assert.Null(p.nombre);

        e.personajes.UtilizarAmigo(0);
        Assert.Equal(("m.glb", 20, 9, 4, "Water"), (p.nombre, p.vida, p.dano, p.magico, p.atributo));
        // The model loads under ModeloVisual only once the unit is active and a frame has run.
        e.amigo.SetActive(true);
        Engine.Frame();
        Assert.NotNull(p.transform.Find("ModeloVisual").Find("Nodo"));
    }

    [Fact]
    public void CrearEnemigo_EligeEntreLosPrimerosNivel()
    {
        Escena e = Nueva();
        // At level 2, only the first two enemies can be drawn; 40 draws make it very unlikely that
        // a random choice misses either one.
        e.pantallas.nivel = 2;
        Transform modelo = e.enemigo.transform.Find("Modelo Enemigo");
        var vistos = new HashSet<string>();
        for (int i = 0; i < 40; i++)
        {
            e.personajes.CrearEnemigo();
            Engine.Frame();
            string nombre = modelo.GetComponent<Personaje>().nombre;
            // After each draw the enemy holds exactly one model child, named like the character,
            // so each new enemy replaces the old one.
            Assert.Equal(nombre, Assert.Single(modelo.Cast<Transform>()).gameObject.name);
            vistos.Add(nombre);
        }
        Assert.Equal(new[] { "Goblin", "Golem" }, vistos.OrderBy(n => n));
    }

    [Fact]
    public void Estadisticas_CopiaSuPersonajeYMuestraVidaYDanio()
    {
        Escena e = Pelea("Water", 11, 4, 2);
        Estadisticas s = Stats(e.amigo);
        Assert.Equal((11, 4, 2, "Water"), (s.vida, s.daño, s.magico, s.atributo));
        Assert.Equal(("11", "4"), (s.Text_vida.text, s.Text_Daño.text));
    }

    [Fact]
    public void Atributos_TankKillerYDarknessSumanMenosQueMagico()
    {
        // With magico 3 the bonus is at most 2, on top of 10 life or 5 damage.
        Assert.InRange(Stats(Pelea("Tank", magico: 3).amigo).vida, 10, 12);
        Assert.InRange(Stats(Pelea("Killer", magico: 3).amigo).daño, 5, 7);
        Assert.InRange(Stats(Pelea("Darkness", magico: 3).amigo).daño, 5, 7);
        // With magico 1, Darkness adds no damage at all.
        Assert.Equal(5, Stats(Pelea("Darkness", magico: 1).amigo).daño);
    }

    [Theory]
    [InlineData("Shooter", 47, 44, 44)]
    [InlineData("Magnetism", 44, 44, 44)]
    [InlineData("Poison", 50, 49, 44)]
    public void Atributos_DisparosDesdeFirepoint(string atributo, int vidaA2s, int vidaA3s, int vidaA8s)
    {
        // The friend's magic is 6 and the Land enemy has 50 life, so the life left after 2, 3 and
        // 8 seconds shows how hard and how often each attribute hits.
        Escena e = Pelea(atributo, magico: 6, enemigo: "Land", vidaE: 50);
        // With both speeds at 0 the units never meet, so only projectiles lower the enemy's life.
        e.amigo.GetComponent<MovimientoAmigo>().velocidad = 0;
        e.enemigo.GetComponent<MovimientoEnemigo>().velocidad = 0;
        Estadisticas enemigo = Stats(e.enemigo);
        Segundos(2);
        Assert.Equal(vidaA2s, enemigo.vida);
        Segundos(1);
        Assert.Equal(vidaA3s, enemigo.vida);
        Segundos(5);
        Assert.Equal(vidaA8s, enemigo.vida);
    }

    // Unity's Start order between a unit's scripts is not defined; here the movement script comes first.
    [Fact]
    public void Atributos_NoDependenDelOrdenDeLosScripts()
    {
        Escena e = Pelea(null, enemigo: "Land", vidaE: 50);
        e.enemigo.GetComponent<MovimientoEnemigo>().velocidad = 0;
        // MovimientoAmigo is added before Estadisticas, so its Start runs first; the result must
        // still match the 44 that Magnetism reaches by 2 s in the theory above.
        var unidad = new GameObject("Amigo") { tag = "Amigo" };
        unidad.transform.position = new Vector3(0, 0, 2);
        var ma = unidad.AddComponent<MovimientoAmigo>();
        (ma.velocidad, ma.Firepoint, ma.magnetismo) = (0, unidad.transform, e.amigo.GetComponent<MovimientoAmigo>().magnetismo);
        var s = unidad.AddComponent<Estadisticas>();
        (s.persona, s.Text_vida, s.Text_Daño) = (unidad.AddComponent<Personaje>(), unidad.AddComponent<TMPro.TextMeshPro>(), unidad.AddComponent<TMPro.TextMeshPro>());
        (s.persona.vida, s.persona.magico, s.persona.atributo) = (10, 6, "Magnetism");
        Segundos(2);
        Assert.Equal(44, Stats(e.enemigo).vida);
    }

    [Theory]
    [InlineData("Water", "Fire", true)]
    [InlineData("Darkness", "Light", false)]
    public void Ataque_ConVentajaDestruyeAlOtro(string amigo, string enemigo, bool ganaAmigo)
    {
        Escena e = Pelea(amigo, enemigo: enemigo);
        // Unity's == reports a destroyed object as null, so the loop stops as soon as either unit
        // is gone.
        Hasta(() => e.amigo == null || e.enemigo == null);
        Assert.Equal(ganaAmigo, e.enemigo == null);
        // With the advantage, the winner takes no damage and keeps its starting life: 10 for the
        // friend, 8 for the enemy.
        Assert.Equal(ganaAmigo ? 10 : 8, Stats(ganaAmigo ? e.amigo : e.enemigo).vida);
    }

    [Fact]
    public void Ataque_EnIgualdadIntercambiaGolpes()
    {
        Escena e = Pelea("Fire", enemigo: "Fire");
        Hasta(() => Stats(e.enemigo).vida < 8);
        // On equal terms both units hit at once: the friend drops 10 - 3 = 7 and the enemy drops 8
        // - 5 = 3.
        Assert.Equal((7, 3), (Stats(e.amigo).vida, Stats(e.enemigo).vida));
        Hasta(() => e.enemigo == null);
        // The second exchange kills the enemy and drops the friend from 7 to 4.
        Assert.Equal(4, Stats(e.amigo).vida);
    }

    [Fact]
    public void Portales_CuestanMedioDanioYDecidenLaPartida()
    {
        Escena e = Pelea("Fire", dano: 9);
        e.portalEnemigo.InicializarVida(10);
        Hasta(() => e.amigo == null);
        // A unit that reaches a portal is destroyed and removes half its damage: 9 / 2 = 4 in
        // integer division, so 10 - 4 = 6, which does not win the level.
        Assert.Equal(6, e.portalEnemigo.vidaPortal);
        Assert.False(e.pantallas.victoria.activeSelf);

        e = Pelea(null, enemigo: "Fire", danoE: 10);
        e.portalAmigo.InicializarVida(5);
        // Half of 10 is 5, which empties the friend portal and shows game over.
        Hasta(() => e.enemigo == null);
        Assert.True(e.portalAmigo.gameover.activeSelf);

        e = Pelea("Fire", dano: 10);
        e.portalEnemigo.InicializarVida(5);
        Hasta(() => e.amigo == null);
        // Bringing the enemy portal to 0 raises the level to 2 and shows the victory screen.
        Assert.Equal((0, 2, true), (e.portalEnemigo.vidaPortal, e.pantallas.nivel, e.pantallas.victoria.activeSelf));
    }

    [Fact]
    public void DescargarRig_AceptaUnaTareaConocidaYRegistraElError()
    {
        Escena e = Nueva();
        e.creacion.enabled = false;
        e.runtime.TextToModel("A robot");
        // An object used as a bool is true once it exists and has not been destroyed, so this
        // waits for the model to arrive.
        Hasta(() => e.runtime.modelo);
        var salida = new StringWriter();
        var errores = new StringWriter();
        (TextWriter o, TextWriter r) = (Console.Out, Console.Error);
        Console.SetOut(salida);
        Console.SetError(errores);
        try
        {
            e.rig.originalModelTaskId = e.runtime.id_modelo;
            e.rig.CrearRig();
            e.rig.CrearAnimaciones(e.runtime.id_modelo);
            Hasta(() => !Engine.Busy(e.rig));
            Assert.Contains("RIG OK", salida.ToString());
            Assert.Contains("ANIMACIONES OK", salida.ToString());
            Assert.Empty(errores.ToString());

            // An unknown task id makes the rig log an error naming the original_model_task_id
            // field.
            e.rig.originalModelTaskId = "desconocida";
            e.rig.CrearRig();
            Hasta(() => !Engine.Busy(e.rig));
            Assert.Contains("Error RIG", errores.ToString());
            Assert.Contains("original_model_task_id", errores.ToString());
        }
        finally
        {
            Console.SetOut(o);
            Console.SetError(r);
        }
    }

    [Fact]
    public void Rotate_GiraSuRitmoPorSegundo()
    {
        Escena e = Nueva();
        e.decoracion.rotateY = 90;
        Segundos(1);
        // 90 degrees per second for one second turns forward from +z to +x, checked to 3 decimal
        // places.
        Assert.Equal(1f, e.decoracion.transform.forward.x, 3);
    }
}
