/*
 * Posts two kinds of JSON tasks to the endpoint in url. One is a biped rig task built on
 * originalModelTaskId; the other is a retarget task that adds walk, idle and shoot presets to a
 * rig task id the caller supplies. Both requests go through EnviarRequest, which only logs the
 * response body, so nothing here returns or stores the id of the task it created.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class DescargarRig : MonoBehaviour
{
    [Header("API")]
    public string apiKey = "TU_API_KEY";
    public string originalModelTaskId;

    public string url = "https://api.tripo3d.ai/v2/openapi/task";

    // ========================= RIG =========================
    public void CrearRig()
    {
        StartCoroutine(RigCoroutine());
    }

    IEnumerator RigCoroutine()
    {
        string json = @"
        {
            ""type"": ""animate_rig"",
            ""original_model_task_id"": """ + originalModelTaskId + @""",
            ""out_format"": ""glb"",
            ""rig_type"": ""biped"",
            ""spec"": ""tripo""
        }";

        // Yielding the nested enumerator makes Unity run EnviarRequest to completion inside this
        // coroutine.
        yield return EnviarRequest(json, "RIG");
    }

    // ==================== ANIMACIONES =====================
    public void CrearAnimaciones(string rigTaskId)
    {
        StartCoroutine(RetargetCoroutine(rigTaskId));
    }

    IEnumerator RetargetCoroutine(string rigTaskId)
    {
        string json = @"
        {
            ""type"": ""animate_retarget"",
            ""original_model_task_id"": """ + rigTaskId + @""",
            ""out_format"": ""glb"",
            ""animations"": [
                ""preset:walk"",
                ""preset:idle"",
                ""preset:shoot""
            ],
            ""animate_in_place"": true
        }";

        yield return EnviarRequest(json, "ANIMACIONES");
    }

    // ========================= HELPERS ========================
    IEnumerator EnviarRequest(string json, string etapa)
    {
        byte[] bodyRaw = Encoding.UTF8.GetBytes(json);

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", "Bearer " + apiKey);

        yield return request.SendWebRequest();

        // Any non-success result, HTTP error codes included, is logged together with the server's
        // body, and the success logs are skipped.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("❌ Error " + etapa + ": " + request.error);
            Debug.LogError(request.downloadHandler.text);
            yield break;
        }

        Debug.Log("✅ " + etapa + " OK:");
        Debug.Log(request.downloadHandler.text);
    }
}
