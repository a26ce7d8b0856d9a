// Stand-in for the Tripo web service: an HTTP server on a loopback address (TRIPO_API_URL, default
// http://127.0.0.1:5080/) that keeps its tasks in memory, finishes each at once and serves each
// task's .glb, built with SharpGLTF: one node named after the prompt, or the original task's nodes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SharpGLTF.Schema2;

namespace TripoApi
{
    public class TripoService
    {
        public const string DefaultAddress = "http://127.0.0.1:5080/";
        const string TaskPath = "/v2/openapi/task";
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, (string type, string[] nodes)> tasks = new ConcurrentDictionary<string, (string, string[])>();
        public string Address { get; }

        public TripoService(string address)
        {
            Address = address;
            listener.Prefixes.Add(address);
        }

        public static void Main(string[] args)
        {
            var service = new TripoService(Environment.GetEnvironmentVariable("TRIPO_API_URL") ?? DefaultAddress);
            service.Start();
            Console.WriteLine("Tripo stand-in listening on " + service.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening) Handle(await listener.GetContextAsync());
            });
        }

        /// <summary>
        /// No Authorization header is read, so requests without an API key succeed, unlike the real
        /// Tripo service, which requires one.
        /// </summary>
        void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            int status = 200;
            byte[] body;
            try
            {
                if (context.Request.HttpMethod == "POST" && path == TaskPath)
                    (status, body) = Create(new StreamReader(context.Request.InputStream).ReadToEnd());
                else if (context.Request.HttpMethod == "GET" && path.StartsWith(TaskPath + "/"))
                    (status, body) = Find(path.Substring(TaskPath.Length + 1));
                else if (context.Request.HttpMethod == "GET" && path.StartsWith("/models/") && tasks.TryGetValue(Path.GetFileNameWithoutExtension(path), out var task))
                    body = Model(task.nodes);
                else
                    (status, body) = Error(404, 1004, "not found: " + path);
            }
            catch (JsonException e)
            {
                (status, body) = Error(400, 1001, "invalid JSON: " + e.Message);
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        (int, byte[]) Create(string json)
        {
            JsonElement request = JsonDocument.Parse(json).RootElement;
            string type = Text(request, "type");
            string[] nodes;
            if (type == "text_to_model")
            {
                if (string.IsNullOrWhiteSpace(Text(request, "prompt"))) return Error(400, 2002, "prompt is empty");
                nodes = new[] { Text(request, "prompt") };
            }
            else if (type == "animate_rig" || type == "animate_retarget")
            {
                if (!tasks.TryGetValue(Text(request, "original_model_task_id") ?? "", out var original))
                    return Error(400, 2003, "original_model_task_id is not a known task");
                nodes = original.nodes;
            }
            else return Error(400, 2002, "unsupported task type: " + type);

            string id = Guid.NewGuid().ToString();
            tasks[id] = (type, nodes);
            return Json(200, new { code = 0, data = new { task_id = id } });
        }

        (int, byte[]) Find(string id)
        {
            if (!tasks.TryGetValue(id, out var task)) return Error(404, 2001, "task not found: " + id);
            var output = new { model = Address + "models/" + id + ".glb" };
            return Json(200, new { code = 0, data = new { task_id = id, type = task.type, status = "success", progress = 100, output } });
        }

        static byte[] Model(string[] nodes)
        {
            ModelRoot model = ModelRoot.CreateModel();
            Scene scene = model.UseScene("default");
            foreach (string node in nodes) scene.CreateNode(node);
            return model.WriteGLB().ToArray();
        }

        static string Text(JsonElement json, string name) =>
            json.ValueKind == JsonValueKind.Object && json.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        static (int, byte[]) Error(int status, int code, string message) => Json(status, new { code, message });

        static (int, byte[]) Json(int status, object value) => (status, JsonSerializer.SerializeToUtf8Bytes(value));
    }
}
