// Stand-in for the Tripo for Unity plug-in: the UI manager hands the prompt of its field to the
// runtime core, which generates a model through the Tripo task endpoint and flags it when done.
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace TripoForUnity
{
    public class TripoSimpleUI_Manager : MonoBehaviour
    {
        public InputField promptInput;
        public TripoRuntimeCore runtimeCore;

        public void OnTextToModelGenerate()
        {
            if (string.IsNullOrEmpty(promptInput.text))
            {
                Debug.LogError("Tripo: the prompt is empty");
                return;
            }
            runtimeCore.TextToModel(promptInput.text);
        }
    }

    public class TripoRuntimeCore : MonoBehaviour
    {
        public string endpoint = "https://api.tripo3d.ai/v2/openapi/task";
        public string apiKey = "";
        public bool modelo;
        public string id_modelo;

        [System.Serializable] public class TaskRequest { public string type; public string prompt; }
        [System.Serializable] public class TaskAnswer { public TaskData data; }
        [System.Serializable] public class TaskData { public string task_id; public string status; }

        public void TextToModel(string prompt) => StartCoroutine(Generate(prompt));

        IEnumerator Generate(string prompt)
        {
            UnityWebRequest post = Request(endpoint, "POST");
            post.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(new TaskRequest { type = "text_to_model", prompt = prompt }, false)));
            post.SetRequestHeader("Content-Type", "application/json");
            yield return post.SendWebRequest();
            if (Failed(post)) yield break;
            string taskId = JsonUtility.FromJson<TaskAnswer>(post.downloadHandler.text).data.task_id;

            while (true)
            {
                UnityWebRequest get = Request(endpoint + "/" + taskId, "GET");
                yield return get.SendWebRequest();
                if (Failed(get)) yield break;
                string status = JsonUtility.FromJson<TaskAnswer>(get.downloadHandler.text).data.status;
                if (status == "success") break;
                if (status != "queued" && status != "running")
                {
                    Debug.LogError("Tripo: task " + taskId + " ended as " + status);
                    yield break;
                }
                yield return new WaitForSeconds(2f);
            }
            id_modelo = taskId;
            modelo = true;
        }

        UnityWebRequest Request(string url, string method)
        {
            var request = new UnityWebRequest(url, method) { downloadHandler = new DownloadHandlerBuffer() };
            request.SetRequestHeader("Authorization", "Bearer " + apiKey);
            return request;
        }

        static bool Failed(UnityWebRequest request)
        {
            if (request.result == UnityWebRequest.Result.Success) return false;
            Debug.LogError("Tripo: " + request.error + " " + request.downloadHandler.text);
            return true;
        }
    }
}
