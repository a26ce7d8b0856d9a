/*
 * Turns three player picks (subject, adjective, attribute) into a text prompt and starts
 * generation through ui_tripo, then waits for runtime to raise its modelo flag. Update polls that
 * flag each frame and passes runtime.id_modelo to recibir_Id. recibir_Id names the model file,
 * registers the new ally with PersonajesManager and starts the download under that same name.
 * Update also keeps the crear button interactable only while all three selections are non-empty.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI; // Para manipular Selectable.interactable

public class Creacion : MonoBehaviour
{
    [Header("UI Preview")]
    public TextMeshProUGUI textoPreviewPrompt;
    public InputField promfinal;
    public string NombredelModelo;
    public int modelosgenerados;
    [Header("Referencia")]
    public TextMeshProUGUI Texto_sujeto;
    public TextMeshProUGUI Texto_Adjetivo;
    public TextMeshProUGUI Texto_atributos;
    public PersonajesManager person;

    public TripoModelDownloader descargar;
    public TripoForUnity.TripoSimpleUI_Manager ui_tripo;
    public TripoForUnity.TripoRuntimeCore runtime;

    public Button crearbutton;

    [Header("Selección Actual")]
    public string atributoSeleccionado;
    public string sujetoSeleccionado;
    public string adjetivoSeleccionado;

    public Button crear;

    [Header("Listas Base")]
    public List<string> atributos = new List<string>();
    public List<string> sujetos = new List<string>();
    public List<string> adjetivos = new List<string>();

    public void Update()
    {
        // The flag is cleared before handling, so each finished model is processed once even
        // though Update runs every frame.
        if (runtime.modelo)
        {
            runtime.modelo = false;
            recibir_Id(runtime.id_modelo);
        }

        // Habilitar botón si los tres valores están seleccionados
        bool atributoLleno = !string.IsNullOrEmpty(atributoSeleccionado);
        bool sujetoLleno = !string.IsNullOrEmpty(sujetoSeleccionado);
        bool adjetivoLleno = !string.IsNullOrEmpty(adjetivoSeleccionado);
        crear.interactable = atributoLleno && sujetoLleno && adjetivoLleno;
    }

    public void ActualizarTextos()
    {
        if (Texto_sujeto != null)
        {
            Texto_sujeto.text = sujetoSeleccionado;
        }

        if (Texto_Adjetivo != null)
        {
            Texto_Adjetivo.text = adjetivoSeleccionado;
        }

        if (Texto_atributos != null)
        {
            Texto_atributos.text = atributoSeleccionado;
        }
    }

    public void recibir_Id(string id)
    {
        modelosgenerados++;
        // The counter is appended so repeated combinations get distinct files: subject Cat,
        // adjective Big and attribute Fire on the third model give Cat_Big_Fire3.glb.
        NombredelModelo = sujetoSeleccionado + "_" + adjetivoSeleccionado + "_" + atributoSeleccionado + modelosgenerados + ".glb";
        person.CrearAmigo(NombredelModelo,adjetivoSeleccionado,atributoSeleccionado, sujetoSeleccionado, id);
        descargar.fileName = NombredelModelo;
        descargar.taskID = id;
        descargar.DownloadModelByTaskID();
        crear.enabled = true;
    }

    public void ConstruirPrompt()
    {
        // Disabling the Button component is separate from the interactable flag that Update
        // recomputes every frame; recibir_Id turns the component back on.
        crear.enabled=false;
        string prompt =
            "A " + sujetoSeleccionado + " " + adjetivoSeleccionado + " " + "with " + atributoSeleccionado + " effects." +
            "Anime-style drawing. Full body in an aggressive fighting pose.";
     

        promfinal.text = prompt;
        textoPreviewPrompt.text = prompt;

        // Después de construir el prompt, llamamos a la función de Tripo.
        ui_tripo.OnTextToModelGenerate();
    }
}
