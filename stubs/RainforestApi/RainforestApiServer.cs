// Stand-in for the Rainforest QA HTTP API (not the real service): an in-memory HttpListener server for
// the /api/1/ paths the desktop client uses, plus /control/ paths with which a test or a person finishes runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RainforestApi
{
    public class RainforestApiServer : IDisposable
    {
        class ApiError : Exception
        {
            public readonly int Status;
            public ApiError(int status, string message) : base(message) { Status = status; }
        }

        class Test
        {
            public int Id;
            public string Title, StartUri, Description, CreatedAt;
            public JArray Tags = new JArray(), Elements = new JArray();
            public List<string> Browsers = new List<string>();
            public List<JObject> History = new List<JObject>();
        }

        class Run
        {
            public int Id;
            /// <summary>
            /// A run stays in_progress until it is aborted or a POST to /control/runs/{id}/complete
            /// sets its results. Nothing here moves a run forward on its own, whereas on the hosted
            /// service testers carry runs to completion.
            /// </summary>
            public string State = "in_progress", Result = "no_result", Description, CreatedAt;
            public List<int> Tests;
            public Dictionary<int, List<string>> Browsers;
            public Dictionary<int, string> Results = new Dictionary<int, string>();
        }

        class Folder
        {
            public int Id;
            public string Title, CreatedAt;
            public JArray Logic;
        }

        class Generator
        {
            public int Id;
            public string Name, Description, Type;
            public JArray Data;
        }

        readonly object gate = new object();
        readonly HttpListener listener = new HttpListener();
        readonly int port;
        readonly string clientToken;
        readonly int creditLimit;
        readonly JArray environments;
        /// <summary>
        /// Tests, runs, folders and generators exist only in these in-memory dictionaries and start
        /// empty, so each restart loses them, unlike the hosted service, which keeps an account's
        /// data.
        /// </summary>
        readonly SortedDictionary<int, Test> tests = new SortedDictionary<int, Test>();
        readonly SortedDictionary<int, Run> runs = new SortedDictionary<int, Run>();
        readonly SortedDictionary<int, Folder> folders = new SortedDictionary<int, Folder>();
        readonly SortedDictionary<int, Generator> generators = new SortedDictionary<int, Generator>();
        int nextTest = 1, nextRun = 1, nextFolder = 1, nextGenerator = 1;
        int creditsUsed, stepsUsed;

        public RainforestApiServer(string seedFile, int port = 0)
        {
            var seed = JObject.Parse(File.ReadAllText(seedFile));
            clientToken = (string)seed["client_token"];
            creditLimit = (int?)seed["credit_limit"] ?? 0;
            environments = seed["environments"] as JArray ?? new JArray();
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.port = port;
            // The listener takes plain HTTP on the loopback address only, while the hosted API is
            // reached over HTTPS.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "RainforestApiServer" }.Start();
        }

        public string BaseAddress => "http://127.0.0.1:" + port + "/api/";

        public void Dispose() => listener.Close();

        void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            int status;
            string text;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                lock (gate)
                {
                    var reply = Route(context.Request, body);
                    status = reply.Item1;
                    text = reply.Item2.ToString(Formatting.None);
                }
            }
            catch (ApiError e)
            {
                status = e.Status;
                text = new JObject { { "error", e.Message } }.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                status = 500;
                text = new JObject { { "error", e.Message } }.ToString(Formatting.None);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        (int, JToken) Route(HttpListenerRequest request, string body)
        {
            var segments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string method = request.HttpMethod;
            if (segments.Length == 4 && segments[0] == "control" && segments[1] == "runs" && segments[3] == "complete" && method == "POST")
                return (200, CompleteRun(Find(runs, segments[2], "run"), Body(body)));
            if (segments.Length == 0 || segments[0] != "api") throw NotFound();
            if (request.Headers["CLIENT_TOKEN"] != clientToken) throw new ApiError(401, "missing or wrong CLIENT_TOKEN header");
            if (segments.Length < 3 || segments[1] != "1") throw NotFound();
            var p = segments.Skip(2).ToArray();
            if (p[p.Length - 1].EndsWith(".json")) p[p.Length - 1] = p[p.Length - 1].Substring(0, p[p.Length - 1].Length - 5);
            int n = p.Length;
            var query = request.QueryString;
            switch (p[0])
            {
                case "tests":
                    if (n == 1 && method == "POST") return (201, TestJson(CreateTest(Body(body))));
                    if (n == 2 && method == "GET") return (200, TestJson(Find(tests, p[1], "test")));
                    if (n == 2 && method == "PUT") return (200, TestJson(UpdateTest(Find(tests, p[1], "test"), Body(body))));
                    if (n == 2 && method == "DELETE") return (200, Remove(tests, p[1], "test"));
                    if (n == 3 && p[2] == "history" && method == "GET")
                        return (200, new JArray(Find(tests, p[1], "test").History.Select(h => h.DeepClone())));
                    break;
                case "runs":
                    if (n == 1 && method == "GET") return (200, Page(runs.Values.Reverse().Select(RunJson), query));
                    if (n == 1 && method == "POST") return (201, RunJson(CreateRun(Body(body))));
                    if (n == 2 && method == "GET") return (200, RunJson(Find(runs, p[1], "run")));
                    if (n == 2 && method == "DELETE") return (200, RunJson(AbortRun(Find(runs, p[1], "run"))));
                    break;
                case "folders":
                    if (n == 1 && method == "GET") return (200, Page(folders.Values.Select(FolderJson), query));
                    if (n == 1 && method == "POST") return (201, FolderJson(SetFolder(null, Body(body))));
                    if (n == 2 && method == "GET") return (200, FolderJson(Find(folders, p[1], "folder")));
                    if (n == 2 && method == "PUT") return (200, FolderJson(SetFolder(Find(folders, p[1], "folder"), Body(body))));
                    if (n == 2 && method == "DELETE") return (200, Remove(folders, p[1], "folder"));
                    break;
                case "environments":
                    if (n == 1 && method == "GET") return (200, environments.DeepClone());
                    if (n == 2 && method == "GET")
                        return (200, environments.FirstOrDefault(e => e["id"]?.ToString() == p[1])?.DeepClone() ?? throw new ApiError(404, "no environment with id " + p[1]));
                    break;
                case "usage":
                    if (n == 1 && method == "GET")
                        return (200, new JObject { { "steps_used", stepsUsed }, { "step_limit", creditLimit }, { "credits_used", creditsUsed }, { "credit_limit", creditLimit }, { "is_unlimited", false } });
                    break;
                case "generators":
                    if (n == 1 && method == "GET") return (200, new JArray(generators.Values.Select(GeneratorJson)));
                    if (n == 1 && method == "POST") return (201, GeneratorJson(SetGenerator(null, Body(body))));
                    if (n == 2 && method == "PUT") return (200, GeneratorJson(SetGenerator(Find(generators, p[1], "generator"), Body(body))));
                    if (n == 2 && method == "DELETE") return (200, Remove(generators, p[1], "generator"));
                    break;
            }
            throw NotFound();
        }

        Test CreateTest(JObject body)
        {
            string title = Str(body, "title");
            if (Blank(title)) throw BadRequest("title must not be blank");
            var test = new Test { Id = nextTest++, Title = title, StartUri = Str(body, "start_uri") ?? "", Description = Str(body, "description") ?? "", CreatedAt = Now() };
            tests[test.Id] = test;
            return test;
        }

        Test UpdateTest(Test test, JObject body)
        {
            string title = Str(body, "title");
            if (title != null && Blank(title)) throw BadRequest("title must not be blank");
            var tags = Arr(body, "tags");
            if (tags != null && tags.Any(t => t.Type != JTokenType.String)) throw BadRequest("tags must be strings");
            var browsers = Arr(body, "browsers");
            if (browsers != null && browsers.Any(b => b.Type != JTokenType.String || Blank((string)b))) throw BadRequest("browsers must be browser names");
            var elements = Arr(body, "elements");
            test.Title = title ?? test.Title;
            test.StartUri = Str(body, "start_uri") ?? test.StartUri;
            test.Description = Str(body, "description") ?? test.Description;
            if (tags != null) test.Tags = (JArray)tags.DeepClone();
            if (elements != null) test.Elements = (JArray)elements.DeepClone();
            if (browsers != null) test.Browsers = browsers.Select(b => (string)b).Distinct().ToList();
            return test;
        }

        Run CreateRun(JObject body)
        {
            var ids = Split(Str(body, "tests"));
            if (ids.Count == 0) throw BadRequest("no tests given");
            string folderId = Str(body, "smart_folder_id");
            if (Blank(folderId)) throw BadRequest("smart_folder_id is required");
            Find(folders, folderId.Trim(), "folder");
            var runTests = ids.Select(id => Find(tests, id, "test")).Distinct().ToList();
            string overrideBrowsers = Str(body, "browsers");
            var browsers = new Dictionary<int, List<string>>();
            long cost = 0;
            foreach (var test in runTests)
            {
                var list = overrideBrowsers != null ? Split(overrideBrowsers) : test.Browsers.ToList();
                if (list.Count == 0) throw BadRequest("test " + test.Id + " has no browser to run on");
                browsers[test.Id] = list;
                cost += (long)test.Elements.Count * list.Count;
            }
            if (creditsUsed + cost > creditLimit)
                throw BadRequest("not enough credits: the run needs " + cost + ", " + (creditLimit - creditsUsed) + " left");
            creditsUsed += (int)cost;
            stepsUsed += (int)cost;
            var run = new Run { Id = nextRun++, Description = Str(body, "description"), CreatedAt = Now(), Tests = runTests.Select(t => t.Id).ToList(), Browsers = browsers };
            runs[run.Id] = run;
            return run;
        }

        Run AbortRun(Run run)
        {
            if (run.State != "in_progress") throw BadRequest("run " + run.Id + " is already " + run.State);
            run.State = "aborted";
            run.Result = "aborted";
            return run;
        }

        JObject CompleteRun(Run run, JObject body)
        {
            if (run.State != "in_progress") throw BadRequest("run " + run.Id + " is " + run.State + ", not in progress");
            var results = new Dictionary<int, string>();
            foreach (var property in body.Properties())
            {
                if (!int.TryParse(property.Name, out int id) || !run.Tests.Contains(id)) throw BadRequest("test " + property.Name + " is not in run " + run.Id);
                string result = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                if (result != "passed" && result != "failed") throw BadRequest("result of test " + id + " must be passed or failed");
                results[id] = result;
            }
            run.Results = results;
            run.State = "complete";
            run.Result = results.ContainsValue("failed") ? "failed" : results.Count > 0 ? "passed" : "no_result";
            string now = Now();
            foreach (var entry in results)
            {
                if (!tests.TryGetValue(entry.Key, out Test test)) continue;
                test.History.InsertRange(0, run.Browsers[entry.Key].Select(b => new JObject { { "run_id", run.Id }, { "browser", b }, { "result", entry.Value }, { "created_at", now } }));
            }
            return RunJson(run);
        }

        Folder SetFolder(Folder folder, JObject body)
        {
            string title = Str(body, "title");
            if (Blank(title)) throw BadRequest("title must not be blank");
            var logic = Arr(body, "logic");
            if (logic == null || logic.Count == 0) throw BadRequest("logic must not be empty");
            var stored = new JArray();
            for (int i = 0; i < logic.Count; i++)
            {
                if (i % 2 == 0)
                {
                    if (!(logic[i] is JObject condition)) throw BadRequest("logic item " + i + " must be a condition");
                    string tag = Str(condition, "tag");
                    if (Blank(tag)) throw BadRequest("logic item " + i + " has a blank tag");
                    var inclusive = condition["inclusive"];
                    if (inclusive != null && inclusive.Type != JTokenType.Boolean && inclusive.Type != JTokenType.Null) throw BadRequest("inclusive must be true or false");
                    stored.Add(new JObject { { "tag", tag }, { "inclusive", inclusive?.Type != JTokenType.Boolean || (bool)inclusive } });
                }
                else
                {
                    if (logic[i].Type != JTokenType.String) throw BadRequest("missing operator between conditions at logic item " + i);
                    string op = (string)logic[i];
                    if (!IsOp(op, "and") && !IsOp(op, "or")) throw BadRequest("unknown operator '" + op + "'");
                    stored.Add(op);
                }
            }
            if (logic.Count % 2 == 0) throw BadRequest("logic must not end with an operator");
            if (folder == null)
            {
                folder = new Folder { Id = nextFolder++, CreatedAt = Now() };
                folders[folder.Id] = folder;
            }
            folder.Title = title;
            folder.Logic = stored;
            return folder;
        }

        Generator SetGenerator(Generator generator, JObject body)
        {
            string name = Str(body, "name"), description = Str(body, "description"), type = Str(body, "generator_type");
            if (Blank(name)) throw BadRequest("name must not be blank");
            if (Blank(description)) throw BadRequest("description must not be blank");
            if (generators.Values.Any(g => g != generator && g.Name == name)) throw BadRequest("a generator named '" + name + "' already exists");
            if (type != "custom" && type != "tabular") throw BadRequest("generator_type must be custom or tabular");
            var data = Arr(body, "data");
            if (data == null || data.Count == 0) throw BadRequest("data must not be empty");
            foreach (var row in data)
            {
                if (!(row is JObject columns) || !columns.HasValues) throw BadRequest("each data row must be an object of columns");
                foreach (var column in columns.Properties())
                {
                    if (Blank(column.Name)) throw BadRequest("a column name is blank");
                    if (!(column.Value is JValue value) || Blank(value.Type == JTokenType.Null ? null : value.ToString())) throw BadRequest("column '" + column.Name + "' has a blank value");
                }
            }
            if (generator == null)
            {
                generator = new Generator { Id = nextGenerator++ };
                generators[generator.Id] = generator;
            }
            generator.Name = name;
            generator.Description = description;
            generator.Type = type;
            generator.Data = (JArray)data.DeepClone();
            return generator;
        }

        JObject TestJson(Test t) => new JObject
        {
            { "id", t.Id }, { "title", t.Title }, { "start_uri", t.StartUri }, { "description", t.Description },
            { "tags", t.Tags.DeepClone() }, { "elements", t.Elements.DeepClone() },
            { "browsers", new JArray(t.Browsers.Select(b => new JObject { { "name", b }, { "state", "enabled" } })) },
            { "created_at", t.CreatedAt },
        };

        JObject RunJson(Run r)
        {
            int passed = r.Results.Values.Count(v => v == "passed"), failed = r.Results.Values.Count(v => v == "failed");
            return new JObject
            {
                { "id", r.Id }, { "state", r.State }, { "result", r.Result }, { "description", r.Description },
                { "total_tests", r.Tests.Count }, { "total_passed_tests", passed }, { "total_failed_tests", failed },
                { "total_no_result_tests", r.Tests.Count - passed - failed }, { "created_at", r.CreatedAt },
                { "tests", new JArray(r.Tests) }, { "browsers", new JArray(r.Browsers.Values.SelectMany(b => b).Distinct()) },
            };
        }

        JObject FolderJson(Folder f) => new JObject
        {
            { "id", f.Id }, { "title", f.Title }, { "created_at", f.CreatedAt },
            { "test_count", tests.Values.Count(t => Matches(f.Logic, t)) }, { "logic", f.Logic.DeepClone() },
        };

        static JObject GeneratorJson(Generator g) => new JObject
        {
            { "id", g.Id }, { "name", g.Name }, { "description", g.Description }, { "generator_type", g.Type },
            { "single_use", false }, { "row_count", g.Data.Count }, { "data", g.Data.DeepClone() },
        };

        static bool Matches(JArray logic, Test test)
        {
            bool result = Holds(logic[0], test);
            for (int i = 1; i + 1 < logic.Count; i += 2)
            {
                bool next = Holds(logic[i + 1], test);
                result = IsOp((string)logic[i], "and") ? result && next : result || next;
            }
            return result;
        }

        static bool Holds(JToken condition, Test test) =>
            test.Tags.Any(t => t.Type == JTokenType.String && (string)t == (string)condition["tag"]) == (bool)condition["inclusive"];

        static bool IsOp(string op, string name) => string.Equals(op, name, StringComparison.OrdinalIgnoreCase);

        static T Find<T>(SortedDictionary<int, T> items, string id, string kind)
        {
            if (int.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out int key) && items.TryGetValue(key, out T item)) return item;
            throw new ApiError(404, "no " + kind + " with id " + id);
        }

        static JObject Remove<T>(SortedDictionary<int, T> items, string id, string kind)
        {
            Find(items, id, kind);
            items.Remove(int.Parse(id, CultureInfo.InvariantCulture));
            return new JObject();
        }

        static JArray Page(IEnumerable<JObject> items, NameValueCollection query)
        {
            int page = PageNumber(query["page"], 1, "page"), size = PageNumber(query["page_size"], 100, "page_size");
            return new JArray(items.Skip((int)Math.Min(int.MaxValue, (long)(page - 1) * size)).Take(size));
        }

        static int PageNumber(string text, int fallback, string name)
        {
            if (text == null) return fallback;
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int value) || value < 1) throw BadRequest(name + " must be a positive integer");
            return value;
        }

        static JObject Body(string text)
        {
            try
            {
                var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
                if (JToken.ReadFrom(reader) is JObject body) return body;
            }
            catch (JsonException) { }
            throw BadRequest("the body must be a JSON object");
        }

        static string Str(JObject body, string key)
        {
            var token = body[key];
            if (token == null || token.Type == JTokenType.Null) return null;
            if (token is JValue value) return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            throw BadRequest(key + " must be a string");
        }

        static JArray Arr(JObject body, string key)
        {
            var token = body[key];
            if (token == null || token.Type == JTokenType.Null) return null;
            return token as JArray ?? throw BadRequest(key + " must be an array");
        }

        static List<string> Split(string text) =>
            (text ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();

        static bool Blank(string text) => string.IsNullOrWhiteSpace(text);

        static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        static ApiError BadRequest(string message) => new ApiError(400, message);

        static ApiError NotFound() => new ApiError(404, "unknown path");
    }
}
