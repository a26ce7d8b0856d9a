using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Asks the Tripo task endpoint for a finished task and saves its model in persistentDataPath under
/// fileName, where PersonajesManager.UtilizarAmigo loads it.
/// </summary>
public class TripoModelDownloader : MonoBehaviour
{
    [Header("API")]
    public string apiKey = "TU_API_KEY";
    public string url = "https://api.tripo3d.ai/v2/openapi/task";
    public string fileName;
    public string taskID;

    [System.Serializable]
    public class Respuesta
    {
        public Datos data;
    }

    [System.Serializable]
    public class Datos
    {
        public Salida output;
    }

    [System.Serializable]
    public class Salida
    {
        public string model;
    }

    public void DownloadModelByTaskID()
    {
        // fileName and taskID are read now, so a later generation does not change this download.
        StartCoroutine(Descargar(taskID, fileName));
    }

    IEnumerator Descargar(string id, string archivo)
    {
        using UnityWebRequest tarea = UnityWebRequest.Get(url + "/" + id);
        tarea.SetRequestHeader("Authorization", "Bearer " + apiKey);
        yield return tarea.SendWebRequest();
        if (Fallo(tarea, "TAREA"))
            yield break;

        string modelo = JsonUtility.FromJson<Respuesta>(tarea.downloadHandler.text).data.output.model;
        using UnityWebRequest descarga = UnityWebRequest.Get(modelo);
        yield return descarga.SendWebRequest();
        if (Fallo(descarga, "DESCARGA"))
            yield break;

        string path = Path.Combine(Application.persistentDataPath, archivo);
        File.WriteAllBytes(path, descarga.downloadHandler.data);
        Debug.Log("✅ Modelo guardado en: " + path);
    }

    bool Fallo(UnityWebRequest request, string etapa)
    {
        if (request.result == UnityWebRequest.Result.Success)
            return false;

        Debug.LogError("❌ Error " + etapa + ": " + request.error);
        Debug.LogError(request.downloadHandler.text);
        return true;
    }
}
