// The start: builds the scene and plays a player's turn with the words SUJETO ADJETIVO ATRIBUTO.
// TRIPO_API_URL points it at the Tripo service (default: the stand-in's address).
using System;
using System.IO;
using System.Linq;
using UnityEngine;

Escena e = Escena.Construir(Environment.GetEnvironmentVariable("TRIPO_API_URL") ?? "http://127.0.0.1:5080/");
Creacion c = e.creacion;
PersonajesManager p = e.personajes;

// 1. The three selections, as the buttons set them.
c.sujetoSeleccionado = args.ElementAtOrDefault(0);
// ElementAtOrDefault gives null for any missing word instead of throwing, so fewer than three
// arguments still reach the check below.
c.adjetivoSeleccionado = args.ElementAtOrDefault(1);
c.atributoSeleccionado = args.ElementAtOrDefault(2);
c.ActualizarTextos();
// One frame runs Start and Update on the active behaviours before the texts and the button are
// read.
Engine.Frame();
Console.WriteLine($"1. Sujeto: {c.Texto_sujeto.text} | Adjetivo: {c.Texto_Adjetivo.text} | Atributo: {c.Texto_atributos.text} | crear interactable: {c.crear.interactable}");
if (!c.crear.interactable)
{
    Console.WriteLine("   Falta una palabra: el botón crear no se puede pulsar.");
    return 0;
}

// 2. Create: prompt, Tripo task, roster entry and .glb.
int antes = p.amigos.Length;
c.ConstruirPrompt();
Console.WriteLine("2. Prompt: " + c.textoPreviewPrompt.text);
string Archivo() => Path.Combine(Application.persistentDataPath, c.NombredelModelo ?? "");
// The wait lasts at most 3000 frames, which is 60 s of game time at 0.02 s each, or until both the
// new ally and its file exist.
for (int i = 0; i < 3000 && !(p.amigos.Length > antes && File.Exists(Archivo())); i++) Engine.Frame();
if (p.amigos.Length == antes || !File.Exists(Archivo()))
{
    Console.WriteLine("   No se creó el amigo o su modelo: ¿palabras que el juego conoce, y el servicio Tripo en marcha?");
    return 1;
}
PersonajesManager.PersonajeData nuevo = p.amigos[^1];
Console.WriteLine($"   Tarea: {e.runtime.id_modelo}");
Console.WriteLine($"   Amigo [{p.amigos.Length - 1}]: {nuevo.nombreModelo} | {nuevo.sujeto} {nuevo.adjetivo} {nuevo.atributo} | Vida:{nuevo.vida} Daño:{nuevo.dano} Mágico:{nuevo.magico}");
Console.WriteLine($"   Archivo: {Archivo()} ({new FileInfo(Archivo()).Length} bytes)");

// 3. The fight: the new ally against an enemy of the level, between the two portals.
p.UtilizarAmigo(p.amigos.Length - 1);
p.CrearEnemigo();
e.portalAmigo.InicializarVida(5);
e.portalEnemigo.InicializarVida(5);
e.amigo.SetActive(true);
e.enemigo.SetActive(true);
// One frame lets the two newly active units run Start before their stats are printed.
Engine.Frame();
// Names each child of the model object followed by that child's own children, so a child A with a
// child A1 reads "A, A1".
string Hijos(GameObject unidad, string modelo) =>
    string.Join(", ", unidad.transform.Find(modelo).Cast<Transform>().SelectMany(m => m.Cast<Transform>().Prepend(m)).Select(t => t.gameObject.name));
Console.WriteLine($"3. Modelo del amigo: {Hijos(e.amigo, "Modelo Amigo")} | del enemigo: {Hijos(e.enemigo, "Modelo Enemigo")}");
Estadisticas sa = e.amigo.GetComponent<Estadisticas>(), se = e.enemigo.GetComponent<Estadisticas>();
Console.WriteLine($"   Amigo: {sa.atributo} vida {sa.vida} daño {sa.daño} mágico {sa.magico} | Enemigo: {se.atributo} vida {se.vida} daño {se.daño} mágico {se.magico}");
// Holds the last printed state, so a line is written only when the state changes.
string ultimo = "";
// Runs while both portals have life left and at least one unit is not yet destroyed; a destroyed
// unit compares equal to null.
for (int i = 1; i < 3000 && e.portalAmigo.vidaPortal > 0 && e.portalEnemigo.vidaPortal > 0 && (e.amigo != null || e.enemigo != null); i++)
{
    Engine.Frame();
    string estado = $"amigo {(e.amigo != null ? sa.vida.ToString() : "caído")} | enemigo {(e.enemigo != null ? se.vida.ToString() : "caído")}"
        + $" | portal amigo {e.portalAmigo.vidaPortal} | portal enemigo {e.portalEnemigo.vidaPortal}";
    // t is the frame count times Time.deltaTime, so frame 50 at 0.02 s prints t=1.00s.
    if (estado != ultimo) Console.WriteLine($"   t={i * Time.deltaTime:F2}s {ultimo = estado}");
}
if (e.pantallas.victoria.activeSelf) Console.WriteLine($"   Victoria: nivel {e.pantallas.nivel}");
else if (e.portalAmigo.gameover.activeSelf) Console.WriteLine("   Derrota: se muestra la pantalla de game over");
else Console.WriteLine("   Sin vencedor: no queda ninguna unidad");

// 4. Rig and animations of the new model; DescargarRig logs the answers.
e.rig.originalModelTaskId = e.runtime.id_modelo;
e.rig.CrearRig();
e.rig.CrearAnimaciones(e.runtime.id_modelo);
Console.WriteLine("4. Rig y animaciones pedidos para la tarea " + e.runtime.id_modelo);
// Busy stays true while DescargarRig has a coroutine running, so this waits for its answers, up to
// 1000 frames.
for (int i = 0; i < 1000 && Engine.Busy(e.rig); i++) Engine.Frame();

// 5. The decoration's turn.
Vector3 f = e.decoracion.transform.forward;
// Atan2(x, z) gives the heading from +z: a forward of (0.50, 0, 0.87) prints 30.0°, and past 180°
// it wraps to negative, so 200° prints −160.0°.
Console.WriteLine($"5. Decoración: {e.decoracion.rotateY}°/s, mira a {f}, {MathF.Atan2(f.x, f.z) * 180 / MathF.PI:F1}° de su inicio");
return 0;
