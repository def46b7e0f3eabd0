// Stand-in for the debates web service (the hosts the app names can't be reached here). Every answer is computed
// from a JSON file of debates: the shipped debates.json, or the file named as an argument.
using System.Text;
using System.Text.Json.Nodes;

namespace DebatesServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>The server, bound where --urls says, over the debates of the file named in args or of debates.json.</summary>
        public static WebApplication Build(string[] args)
        {
            var file = args.FirstOrDefault(a => !a.StartsWith("--") && File.Exists(a)) ?? Path.Combine(AppContext.BaseDirectory, "debates.json");
            var debates = JsonNode.Parse(File.ReadAllText(file)).AsArray().Select(d => d.AsObject()).ToList();
            var app = WebApplication.CreateBuilder(args).Build();
            foreach (var prefix in new[] { "api/rest", "rest", "rsd/rest" })
            {
                var routes = app.MapGroup(prefix);
                routes.MapGet("memberlist", () => Counts(debates, "membername", "totalcount"));
                routes.MapGet("memberlist/search", (HttpRequest r) => Page(r, debates.Where(d => Members(d).Contains((string)r.Query["membername"]))));
                routes.MapGet("debatelist", () => Counts(debates, "debate", "totalCount"));
                routes.MapGet("debatelist/search", (HttpRequest r) => Page(r, Matching(debates, r, ("debate", "debatetype"))));
                routes.MapGet("titlesubjectlist", () => Counts(debates, "debatetitlesubject", "totalCount"));
                routes.MapGet("titlesubjectlist/search", (HttpRequest r) => Page(r, Matching(debates, r, ("debatetitlesubject", "titlesubject"))));
                routes.MapGet("debatedatelist", () => Counts(debates, "debatedate", "totalcount"));
                routes.MapGet("debatedatelist/search", (HttpRequest r) => Page(r, Matching(debates, r, ("debatedate", "debatedate"))));
                routes.MapGet("sessionlist", () => Counts(debates, "sessionnumber", "totalcount"));
                routes.MapGet("sessionlist/search", (HttpRequest r) => Page(r, Matching(debates, r, ("sessionnumber", "sessionno"))));
                routes.MapGet("advance/search", (HttpRequest r) => Page(r, Matching(debates, r, ("sessionnumber", "sessionno"), ("debate", "debatetype"), ("debatetitlesubject", "titlesubject"))
                    .Where(d => !r.Query.ContainsKey("membername") || Members(d).Contains((string)r.Query["membername"]))));
                routes.MapGet("searchresult", (HttpRequest r) => Page(r, Matching(debates, r, ("debate", "debatetype"))));
                routes.MapGet("sortlist", () => new JsonArray(debates.SelectMany(d => d.Where(f => f.Value is JsonValue).Select(f => f.Key)).Distinct()
                    .Select(k => (JsonNode)new JsonObject { ["theValue"] = k }).ToArray()));
                routes.MapGet("datelist", () => new JsonArray(debates.GroupBy(d => ((string)d["debatedate"], (string)d["sessionnumber"]))
                    .Select(g => (JsonNode)new JsonObject { ["debatedate"] = g.Key.Item1, ["sessionnumber"] = g.Key.Item2, ["totalcount"] = g.Count() }).ToArray()));
                routes.MapGet("bitstream/download", (string resource_id) =>
                {
                    var debate = debates.FirstOrDefault(d => (string)d["resource_id"] == resource_id);
                    return debate == null ? Results.NotFound() : Results.File(Pdf(debate), "application/pdf", resource_id + ".pdf");
                });
            }
            return app;
        }

        static IEnumerable<string> Members(JsonObject debate)
        {
            return debate["membername"].AsArray().Select(m => (string)m);
        }

        // Each value of the field (each name, for the members) with the number of debates that hold it.
        static JsonArray Counts(List<JsonObject> debates, string field, string countName)
        {
            var values = debates.SelectMany(d => field == "membername" ? Members(d) : new[] { (string)d[field] });
            return new JsonArray(values.GroupBy(v => v).Select(g => (JsonNode)new JsonObject { [field] = g.Key, [countName] = g.Count() }).ToArray());
        }

        // The debates whose fields equal every query parameter given: (field, parameter) pairs.
        static IEnumerable<JsonObject> Matching(List<JsonObject> debates, HttpRequest request, params (string Field, string Parameter)[] filters)
        {
            var given = filters.Where(f => request.Query.ContainsKey(f.Parameter)).ToList();
            return debates.Where(d => given.All(f => (string)d[f.Field] == request.Query[f.Parameter].First()));
        }

        static JsonArray Page(HttpRequest request, IEnumerable<JsonObject> debates)
        {
            var start = int.TryParse(request.Query["start"], out var s) ? s : 0;
            var size = int.TryParse(request.Query["size"], out var n) ? n : int.MaxValue;
            return new JsonArray(debates.Skip(start).Take(size).Select(d => d.DeepClone()).ToArray());
        }

        // A one-page PDF that prints the debate's record.
        static byte[] Pdf(JsonObject debate)
        {
            var lines = new[] { (string)debate["debatetitle"], "Subject: " + debate["debatetitlesubject"], "Type: " + debate["debate"],
                "Date: " + debate["debatedate"], "Session: " + debate["sessionnumber"], "Members: " + string.Join(", ", Members(debate)) };
            var text = "BT /F1 12 Tf 50 800 Td 18 TL " + string.Concat(lines.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T* ")) + "ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer << /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
