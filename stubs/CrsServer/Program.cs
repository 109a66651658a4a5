// Stand-in for the CRS server, which cannot be had here: answers every call of CrsApiManager on HttpListener.
// Keeps scanners, statuses, capabilities and tasks in memory, takes new tasks and task status changes (curl),
// writes each received document as <taskId>_<documentNumber>.tif into the output folder, and prints one line per call.
// Usage: CrsServer.exe http://127.0.0.1:PORT/ OUTPUT_FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;

namespace CrsServer
{
    internal static class Program
    {
        private static readonly Dictionary<int, ScannerStatus> Scanners = new Dictionary<int, ScannerStatus>();
        private static readonly Dictionary<int, ScannerTaskEntity> Tasks = new Dictionary<int, ScannerTaskEntity>();
        private static readonly Dictionary<int, ScannerTaskStatus> TaskStatuses = new Dictionary<int, ScannerTaskStatus>();
        private static string _output;

        private static void Main(string[] args)
        {
            if (!new Uri(args[0]).IsLoopback)
            {
                throw new ArgumentException("The CRS stand-in listens on a loopback address only.");
            }

            _output = Directory.CreateDirectory(args[1]).FullName;
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var path = request.Url.AbsolutePath.Trim('/').Split('/');
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }

                int status = 200;
                string answer;
                try
                {
                    answer = Handle(request.HttpMethod, path, request.QueryString, body);
                }
                catch (KeyNotFoundException ex)
                {
                    status = 404;
                    answer = ex.Message;
                }
                catch (Exception ex)
                {
                    status = 500;
                    answer = ex.Message;
                }

                var text = path.Last() == "documents" ? body.Length + " bytes" : Encoding.UTF8.GetString(body);
                Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} {text} -> {status} {answer}");
                var bytes = Encoding.UTF8.GetBytes(answer ?? "null");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Handle(string method, string[] path, System.Collections.Specialized.NameValueCollection query, byte[] body)
        {
            var route = method + " " + string.Join("/", path.Select(p => int.TryParse(p, out _) ? "{id}" : p));
            var id = path.Length > 2 && int.TryParse(path[2], out var number) ? number : 0;
            var json = Encoding.UTF8.GetString(body);
            switch (route)
            {
                case "POST api/scanners":
                    var scannerId = Scanners.Count == 0 ? 1 : Scanners.Keys.Max() + 1;
                    Scanners[scannerId] = ScannerStatus.Enabled;
                    return JsonConvert.SerializeObject(scannerId);
                case "DELETE api/scanners/{id}":
                    Find(Scanners, id);
                    Scanners.Remove(id);
                    return null;
                case "POST api/scanners/{id}/capabilities":
                    Find(Scanners, id);
                    JsonConvert.DeserializeObject<CrsScannerCapabilities>(json);
                    return null;
                case "PUT api/scanners/{id}/status":
                    var update = JObject.Parse(json);
                    Scanners[id] = update["Status"].ToObject<ScannerStatus>();
                    if (update["TaskId"] != null)
                    {
                        var taskId = update["TaskId"].ToObject<int>();
                        Find(Tasks, taskId);
                        TaskStatuses[taskId] = update["TaskStatus"].ToObject<ScannerTaskStatus>();
                    }

                    return null;
                case "GET api/tasks":
                    var scannerIds = (query["scannerIds"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);
                    return JsonConvert.SerializeObject(Tasks.Values
                        .Where(t => scannerIds.Contains(t.ScannerId) && TaskStatuses[t.ScannerTaskId] == ScannerTaskStatus.WaitingForProcessing));
                case "POST api/tasks":
                    var task = JsonConvert.DeserializeObject<ScannerTaskEntity>(json);
                    task.ScannerTaskId = task.ScannerTaskId > 0 ? task.ScannerTaskId : Tasks.Count == 0 ? 1 : Tasks.Keys.Max() + 1;
                    Tasks[task.ScannerTaskId] = task;
                    TaskStatuses[task.ScannerTaskId] = ScannerTaskStatus.WaitingForProcessing;
                    return JsonConvert.SerializeObject(task.ScannerTaskId);
                case "GET api/tasks/{id}/status":
                    return JsonConvert.SerializeObject(Find(TaskStatuses, id).ToString());
                case "PUT api/tasks/{id}/status":
                    Find(TaskStatuses, id);
                    TaskStatuses[id] = JsonConvert.DeserializeObject<ScannerTaskStatus>(json);
                    return null;
                case "POST api/tasks/{id}/documents":
                    Find(Tasks, id);
                    var file = Path.Combine(_output, $"{id}_{query["documentNumber"]}.tif");
                    using (var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                    using (var stream = File.Create(file))
                    {
                        gzip.CopyTo(stream);
                    }

                    return JsonConvert.SerializeObject(file);
                case "POST api/tasks/{id}/autostop":
                    Find(Tasks, id);
                    return null;
                default:
                    throw new KeyNotFoundException("No route " + route);
            }
        }

        private static T Find<T>(Dictionary<int, T> items, int id)
        {
            if (!items.TryGetValue(id, out var item))
            {
                throw new KeyNotFoundException("Unknown id " + id);
            }

            return item;
        }
    }
}
