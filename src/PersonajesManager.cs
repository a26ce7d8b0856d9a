/*
 * Keeps the allied roster as a PersonajeData array saved to amigos.json under persistentDataPath.
 * Start loads it, and CrearAmigo appends an ally whose stats are rolled from the attribute and
 * subject tables, then rewrites the file. UtilizarAmigo copies one entry onto the Personaje of the
 * "Modelo Amigo" child of ScreenManager.objetoinstanciado and loads its .glb file. CrearEnemigo
 * picks an enemies entry bounded by ScreenManager.nivel and instantiates its prefab under "Modelo
 * Enemigo". These Personaje values are what Estadisticas copies when the unit starts.
 */
using UnityEngine;
using GLTFast;
using System.IO;

public class PersonajesManager : MonoBehaviour
{
    [Header("Tipos para AMIGOS")]
    public StatsTipo[] tiposAmigos = new StatsTipo[2];

    [Header("Sujetos para AMIGOS")]
    public StatsSujeto[] sujetosAmigos;
    public StatsSujeto[] SujetossEnemigos;

    [Header("Tipos para ENEMIGOS (BASE)")]
    public StatsTipo[] tiposEnemigos = new StatsTipo[2];

    [Header("Datos de personajes")]
    public PersonajeData[] amigos;
    public PersonajeData[] enemigos;
    [Header("Objeto AMIGO en escena")]
    public GameObject amigo;
    [Header("Objeto Enemigo en escena")]
    public GameObject Enemigo;
    public ScreenManager ScreenManager;


    [System.Serializable]
    public class StatsTipo
    {
        public string atributo;

        [Header("Stats base")]
        public int vidaBase;
        public int danoBase;
        public int poderHabilidadBase;

        [Header("Stats máximos")]
        public int vidaMax;
        public int danoMax;
        public int poderHabilidadMax;
    }

    [System.Serializable]
    public class StatsSujeto
    {
        public string sujeto;
        [Header("Stats base")]
        public int vidaBase;
        public int danoBase;
        public int poderHabilidadBase;
    }

    /// <summary>
    /// Serializable, so it shows in the inspector and JsonUtility writes its fields into
    /// amigos.json.
    /// </summary>
    [System.Serializable]
    public class PersonajeData
    {
        public string nombreModelo;   // Nombre del modelo 
        public GameObject modeloPrefab;
        public int vida;
        public int dano;
        public string atributo;
        public int magico;
        public string adjetivo;
        public string sujeto;
        public string ID_Tripo;
    }

    void Start()
    {
        CargarAmigos();
    }

    /// <summary>
    /// Nothing is stored unless both the attribute and the subject exist in their tables. Each
    /// failure only logs and returns, and Creacion.recibir_Id still starts the download afterwards.
    /// </summary>
    public void CrearAmigo(string nombre,string adjetivo, string atributo,string sujeto, string id)
    {
        PersonajeData nuevoAmigo = new PersonajeData();

        nuevoAmigo.nombreModelo = nombre;

        //Buscar tipo
        StatsTipo tipoSeleccionado = null;
        for (int i = 0; i < tiposAmigos.Length; i++)
        {
            if (tiposAmigos[i].atributo == atributo)
            {
                tipoSeleccionado = tiposAmigos[i];
                break;
            }
        }

        if (tipoSeleccionado == null)
        {
            Debug.LogError("Atributo no encontrado: " + atributo);
            return;
        }

        //random
        int randomVida = UnityEngine.Random.Range(
            tipoSeleccionado.vidaBase,
            tipoSeleccionado.vidaMax + 1
        );

        // Int Random.Range excludes the maximum, so each +1 makes the max reachable: danoBase 2
        // and danoMax 4 roll 2, 3 or 4.
        int randomDano = UnityEngine.Random.Range(
            tipoSeleccionado.danoBase,
            tipoSeleccionado.danoMax + 1
        );

        int randomMagico = UnityEngine.Random.Range(
            tipoSeleccionado.poderHabilidadBase,
            tipoSeleccionado.poderHabilidadMax + 1
        );

        StatsSujeto sujetoSeleccionado = null;
        for (int i = 0; i < sujetosAmigos.Length; i++)
        {
            if (sujetosAmigos[i].sujeto == sujeto)
            {
                sujetoSeleccionado = sujetosAmigos[i];
                break;
            }
        }

        if (sujetoSeleccionado == null)
        {
            Debug.LogError("Sujeto no encontrado: " + sujeto);
            return;
        }

        //stats finales
        nuevoAmigo.vida = sujetoSeleccionado.vidaBase + randomVida;
        // Final stats add the subject's base to the attribute roll: a subject vidaBase of 4 plus a
        // vida roll of 12 gives 16. Daño and magico work the same way.
        nuevoAmigo.dano = sujetoSeleccionado.danoBase + randomDano;
        nuevoAmigo.magico = sujetoSeleccionado.poderHabilidadBase + randomMagico;

        //guardar info 
        nuevoAmigo.atributo = atributo;
        nuevoAmigo.sujeto = sujeto;
        nuevoAmigo.adjetivo = adjetivo;
        nuevoAmigo.ID_Tripo = id;

      

        // Agregar al array
        PersonajeData[] nuevoArray = new PersonajeData[amigos.Length + 1];
        // Copying into a one-longer array keeps earlier entries at the same index and puts the new
        // ally last, so indexes already passed to UtilizarAmigo stay valid.
        for (int i = 0; i < amigos.Length; i++)
        {
            nuevoArray[i] = amigos[i];
        }
        nuevoArray[nuevoArray.Length - 1] = nuevoAmigo;
        amigos = nuevoArray;

        Debug.Log("Total amigos: " + amigos.Length);

        for (int i = 0; i < amigos.Length; i++)
        {
            Debug.Log(
                $"[{i}] {amigos[i].nombreModelo} | Vida:{amigos[i].vida} | Daño:{amigos[i].dano}"
            );
        }

        // The whole roster is rewritten to disk after each addition.
        GuardarAmigos();
    }

    public void UtilizarAmigo(int index)
    {
        // The target is re-read from ScreenManager on every call, before any validation.
        amigo = ScreenManager.objetoinstanciado;
        if (index < 0 || index >= amigos.Length)
        {
            Debug.LogError("Índice inválido");
            return;
        }
        if (amigo == null)
        {
            Debug.LogError("No hay GameObject amigo asignado");
            return;
        }

        PersonajeData data = amigos[index];

        // ===============================
        // BUSCAR HIJO
        // ===============================
        Transform parent = amigo.transform.Find("Modelo Amigo"); //El padre es el gameobject amigo y el hijo es donde se guardan los datos y los modelos 

        if (parent == null)
        {
            Debug.LogError("No se encontró el hijo 'Modelo Amigo'");
            return;
        }

        // Buscar script Personaje en el hijo
        Personaje DatosdeAmigo = parent.GetComponent<Personaje>() ;

        if (DatosdeAmigo == null)
        {
            Debug.LogError("El hijo 'Modelo Amigo' no tiene script Personaje");
            return;
        }

        // ===============================
        // APLICAR DATOS
        // ===============================
        DatosdeAmigo.nombre = data.nombreModelo;
        // Stats go onto the Personaje on the child itself, so they survive the child-clearing loop
        // below.
        DatosdeAmigo.vida = data.vida;
        DatosdeAmigo.dano = data.dano;
        DatosdeAmigo.magico = data.magico;
        DatosdeAmigo.atributo = data.atributo;

        // ===============================
        // LIMPIAR MODELOS ANTERIORES
        // ===============================
        foreach (Transform child in parent)
        {
            // Destroy takes effect at the end of the frame, so the loop still visits every child.
            // ModeloVisual is created after the loop and is not removed.
            Destroy(child.gameObject);
        }

        // ===============================
        // CARGAR MODELO DESDE persistentDataPath
        // ===============================
        string path = Path.Combine(Application.persistentDataPath, data.nombreModelo);

        // The file name is nombreModelo, the same name Creacion gives the downloader as fileName.
        // If the file is absent, the stats stay applied but no model is shown.
        if (!File.Exists(path))
        {
            Debug.LogError("Modelo no encontrado: " + path);
            return;
        }

        GameObject modelObj = new GameObject("ModeloVisual");
        // Passing false keeps the new object's identity local transform, placing the model at the
        // child's origin.
        modelObj.transform.SetParent(parent, false);

        GltfAsset gltf = modelObj.AddComponent<GltfAsset>();
        // The local file path is handed to glTFast's GltfAsset, which loads the model from that
        // file.
        gltf.Url = path;    

        Debug.Log("Amigo actualizado correctamente en el hijo Modelo Amigo");
    }

    public void CrearEnemigo()
    {
        Enemigo = ScreenManager.enemigoinstanciado;

        if (Enemigo == null)
        {
            Debug.LogError("No hay enemigo instanciado en ScreenManager");
            return;
        }

        if (enemigos == null || enemigos.Length == 0)
        {
            Debug.LogError("No hay datos de enemigos en la lista");
            return;
        }

        int IndexRandom;
        // nivel limits the pool to the first nivel entries unless it exceeds the list: with 5
        // enemies, nivel 2 picks index 0 or 1, while nivel 8 picks 0 to 4.
        if (ScreenManager.nivel > enemigos.Length)
        {
            IndexRandom = UnityEngine.Random.Range(0,enemigos.Length);
        }
        else
        {
            IndexRandom = UnityEngine.Random.Range(0, ScreenManager.nivel);
        }
            PersonajeData data = enemigos[IndexRandom];
          

        // ===============================
        // BUSCAR HIJO
        // ===============================
        Transform parent = Enemigo.transform.Find("Modelo Enemigo");

        if (parent == null)
        {
            Debug.LogError("No se encontró el hijo 'Modelo Enemigo'");
            return;
        }

        Personaje data_Enemigo  = parent.GetComponent<Personaje>();

        if (data_Enemigo == null)
        {
            Debug.LogError("El hijo 'Modelo Enemigo' no tiene script Personaje");
            return;
        }

        // ===============================
        // APLICAR DATOS
        // ===============================
        data_Enemigo.nombre = data.nombreModelo;
        // Stats are written and old models cleared before the prefab check below, so an entry
        // without modeloPrefab leaves the stats applied and no model.
        data_Enemigo.vida = data.vida;
        data_Enemigo.dano = data.dano;
        data_Enemigo.magico = data.magico;
        data_Enemigo.atributo = data.atributo;

        // ===============================
        // LIMPIAR MODELOS ANTERIORES
        // ===============================
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }

        // ===============================
        // CARGAR MODELO REAL
        // ===============================
        if (data.modeloPrefab == null)
        {
            Debug.LogError("El enemigo no tiene modelo asignado");
            return;
        }

        GameObject modeloInstanciado =
            Instantiate(data.modeloPrefab, parent);

        // Resetting the local transform cancels any offset, rotation or scale stored on the
        // prefab's root.
        modeloInstanciado.transform.localPosition = Vector3.zero;
        modeloInstanciado.transform.localRotation = Quaternion.identity;
        modeloInstanciado.transform.localScale = Vector3.one;

        Debug.Log($"Enemigo creado: {data.nombreModelo} | Vida:{data.vida} | Daño:{data.dano}");
    }

    /// <summary>
    /// JsonUtility cannot serialize a bare array at top level, so the roster is wrapped in this
    /// class.
    /// </summary>
    [System.Serializable]
            public class AmigosSaveData
            {
                public PersonajeData[] amigos;
            }

            public void GuardarAmigos()
            {
                AmigosSaveData data = new AmigosSaveData();
                data.amigos = amigos;

                string json = JsonUtility.ToJson(data, true);
                string path = Path.Combine(Application.persistentDataPath, "amigos.json");

                File.WriteAllText(path, json);

                Debug.Log("Amigos guardados en: " + path);
            }
    public void CargarAmigos()
            {
                string path = Path.Combine(Application.persistentDataPath, "amigos.json");

                // Without a saved file, the roster stays as set in the inspector.
                if (!File.Exists(path))
                {
                    Debug.Log("No hay archivo de amigos guardado aún");
                    return;
                }

                string json = File.ReadAllText(path);
                AmigosSaveData data = JsonUtility.FromJson<AmigosSaveData>(json);

                // A file that parses to nothing leaves the current roster untouched.
                if (data != null && data.amigos != null)
                {
                    amigos = data.amigos;
                    Debug.Log("Amigos cargados: " + amigos.Length);
                }
            }
}
