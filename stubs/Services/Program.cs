// Stand-in, for tests and local runs, for the servers MacMBoxExport calls: the source mail service's REST API
// (/api/accounts...), its accounts server (/oauth/v2/token), Microsoft Graph (/v1.0/...) and the network probe (/probe).
// Arguments: --mailbox DIR (each sub-folder, recursively, a mail folder of .eml files; a file named "read-*" is read),
// --account EMAIL, --account2 EMAIL, --token A,B (access tokens accepted from the start), --refresh A,B (refresh tokens
// accepted from the start), --port (http, 5080), --tlsport (https, 5443), --cert PATH (PEM; made with PATH.key if missing).
// Test switches: GET /stub/code (a fresh sign-in code), POST /stub/expire (every token given so far stops working), POST /stub/revive (they work again),
// POST /stub/fail-create?count=N[&abort=true] (the next N Graph message creations answer 500, or drop the connection),
// POST /stub/probe-fail?count=N (the next N probes answer 503).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MimeKit;

var builder = WebApplication.CreateBuilder(args);
var cfg = builder.Configuration;
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var cert = LoadCert(cfg["cert"] ?? Path.Combine(Path.GetTempPath(), "stub-services.pem"));
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, int.Parse(cfg["port"] ?? "5080"));
    k.Listen(IPAddress.Loopback, int.Parse(cfg["tlsport"] ?? "5443"), o => o.UseHttps(cert));
});
var app = builder.Build();

// ---- state (one lock for all of it) ----
object L = new();
HashSet<string> valid = new(Split(cfg["token"])), refresh = new(Split(cfg["refresh"])), codes = new(), dead = new(), seen = new();
(string Id, string Mail)[] accounts = { ("1000000000001", cfg["account"] ?? "user@example.com"), ("1000000000002", cfg["account2"] ?? "user2@example.com") };
var folders = new List<MF>();
var msgs = new List<MM>();
long nid = 2000000000;
if (cfg["mailbox"] != null) Load(cfg["mailbox"], "");
int failCreate = 0, probeFail = 0, gid = 0;
bool abortCreate = false;
const string DRIVE = "b!drive1";
var g = new List<It>();
var wk = new Dictionary<string, string>();
var blobs = new Dictionary<string, byte[]>();
var ups = new Dictionary<string, MemoryStream>();
var root = Add("", new JsonObject { ["displayName"] = "Top of Information Store" });
wk["msgfolderroot"] = root.Id;
foreach (var (k, n) in new[] { ("inbox", "Inbox"), ("drafts", "Drafts"), ("sentitems", "Sent Items"), ("deleteditems", "Deleted Items"), ("junkemail", "Junk Email") })
    wk[k] = Add(root.Id + "/childFolders", new JsonObject { ["displayName"] = n, ["parentFolderId"] = root.Id, ["wellKnownName"] = k }).Id;
Add("calendars", new JsonObject { ["name"] = "Calendar", ["isDefaultCalendar"] = true });
wk["root"] = Add("", new JsonObject { ["name"] = "root", ["folder"] = new JsonObject(), ["root"] = new JsonObject() }, "").Id;

app.Use(async (c, next) => { await next(); Console.WriteLine($"{c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}"); });
app.MapGet("/probe", () => { lock (L) { if (probeFail > 0) { probeFail--; return Results.StatusCode(503); } } return Results.Text("Microsoft Connect Test"); });
app.MapGet("/stub/code", () => { var k = Tok(); lock (L) codes.Add(k); return k; });
app.MapPost("/stub/expire", () => { lock (L) { dead.UnionWith(valid); dead.UnionWith(seen); valid.Clear(); } return "expired"; });
app.MapPost("/stub/revive", () => { lock (L) { valid.UnionWith(dead); dead.Clear(); } return "revived"; });
app.MapPost("/stub/fail-create", (int? count, bool? abort) => { lock (L) { failCreate = count ?? 1; abortCreate = abort == true; } return "ok"; });
app.MapPost("/stub/probe-fail", (int? count) => { lock (L) probeFail = count ?? 1; return "ok"; });

// ---- accounts server: a sign-in code (once) or a refresh token, in the field grant_type names, buys an access token ----
app.MapPost("/oauth/v2/token", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    string g = f["grant_type"], v = g == "authorization_code" ? (string)f["code"] : g == "refresh_token" ? (string)f["refresh_token"] : null, r = null, t = Tok();
    if (string.IsNullOrEmpty(v)) return J(new { error = "invalid_request" }, 400);
    lock (L)
    {
        if (g == "authorization_code" && codes.Remove(v)) refresh.Add(r = Tok());
        else if (g != "refresh_token" || !refresh.Contains(v)) return J(new { error = "invalid_code" }, 400);
        // A token issued here stays valid until /stub/expire, whatever expires_in says, while the
        // real accounts server lets it lapse after that many seconds.
        valid.Add(t);
    }
    var o = new JsonObject { ["access_token"] = t, ["api_domain"] = $"{c.Request.Scheme}://{c.Request.Host}", ["token_type"] = "Bearer", ["expires_in"] = 3600 };
    if (r != null) o["refresh_token"] = r;
    return J(o);
});

// ---- mail API: header "Authorization: Zoho-oauthtoken TOKEN" (or Bearer) with a token issued above ----
var api = app.MapGroup("/api/accounts").AddEndpointFilter(async (ctx, next) =>
{
    string a = ctx.HttpContext.Request.Headers.Authorization;
    int i = a?.IndexOf(' ') ?? -1;
    bool ok;
    lock (L) ok = i > 0 && valid.Contains(a[(i + 1)..].Trim());
    return ok ? await next(ctx) : J(new { ErrorCode = "INVALID_TOKEN", status = new { code = 401, description = "Authentication Failed" }, data = new { errorCode = "INVALID_OAUTHTOKEN" } }, 401);
});
api.MapGet("", () => J(Ok(accounts.Select(a => new { accountId = a.Id, primaryEmailAddress = a.Mail, mailboxAddress = a.Mail, incomingUserName = a.Mail,
    accountDisplayName = a.Mail.Split('@')[0], emailAddress = new[] { new { mailId = a.Mail, isPrimary = true } } }))));
api.MapGet("/{acc}/folders", (string acc) =>
{
    lock (L) return accounts.Any(a => a.Id == acc) ? J(Ok(folders.Where(f => f.Acc == acc).Select(FJ).ToList())) : Err(404, "INVALID_ACCOUNT");
});
// start is 1-based, limit the page size (10 by default, 200 at most); messages in file-name order
api.MapGet("/{acc}/messages/view", (string acc, string folderId, int? start, int? limit) =>
{
    lock (L)
    {
        var f = folders.FirstOrDefault(x => x.Id == folderId && x.Acc == acc);
        return f == null ? Err(404, "INVALID_FOLDER") : J(Ok(msgs.Where(m => m.Fid == f.Id).Skip(Math.Max(start ?? 1, 1) - 1).Take(Math.Clamp(limit ?? 10, 1, 200)).Select(MJ).ToList()));
    }
});
// the raw MIME text comes as data.content
Delegate orig = (string acc, string id) =>
{
    lock (L)
    {
        var m = msgs.FirstOrDefault(x => x.Id == id && folders.Any(f => f.Id == x.Fid && f.Acc == acc));
        return m == null ? Err(404, "INVALID_MESSAGE") : J(Ok(new { messageId = id, content = File.ReadAllText(m.File) }));
    }
};
api.MapGet("/{acc}/messages/{id}/originalmessage", orig);
api.MapGet("/{acc}/folders/{fid}/messages/{id}/originalmessage", orig);
// folder create: {"path"|"folderName": name, "parent"|"parentFolderId": id}; answers data.folderId and data.folderID
Delegate mk = async (HttpContext c, string acc) =>
{
    var b = c.Request.ContentLength > 0 ? await JsonNode.ParseAsync(c.Request.Body) as JsonObject : null;
    string name = (string)(b?["path"] ?? b?["folderName"]), par = (string)(b?["parent"] ?? b?["parentFolderId"]), n = name;
    lock (L)
    {
        var p = folders.FirstOrDefault(f => f.Id == par && f.Acc == acc);
        if (!accounts.Any(a => a.Id == acc) || string.IsNullOrEmpty(name) || name.Contains('/') || par != null && p == null) return Err(400, "INVALID_INPUT");
        for (int i = 1; folders.Any(f => f.Acc == acc && f.Path == p?.Path + "/" + n); i++)
        {
            if (c.Request.Query["autorename"] != "true") return Err(409, "FOLDER_ALREADY_EXISTS");
            n = $"{name} ({i})";
        }
        var nf = new MF { Id = (++nid).ToString(), Acc = acc, Name = n, Path = p?.Path + "/" + n };
        folders.Add(nf);
        return J(Ok(new JsonObject { ["folderId"] = nf.Id, ["folderID"] = nf.Id, ["folderName"] = n, ["path"] = nf.Path }));
    }
};
api.MapPost("/{acc}", mk);
api.MapPost("/{acc}/folders", mk);

// ---- Graph: /me/... and /users/{id or e-mail}/... are the same one mailbox; any bearer token not expired is taken ----
app.MapPut("/upload/{id}", async (HttpContext c, string id) =>
{
    var ms = new MemoryStream();
    await c.Request.Body.CopyToAsync(ms);
    var m = Regex.Match(c.Request.Headers.ContentRange.ToString(), @"bytes (\d+)-(\d+)/(\d+)");
    lock (L)
    {
        if (!ups.TryGetValue(id, out var u) || !m.Success) return GErr(404, "itemNotFound", "No such upload session.");
        long a = long.Parse(m.Groups[1].Value), e = long.Parse(m.Groups[2].Value), t = long.Parse(m.Groups[3].Value);
        // Each fragment is written at the start offset its Content-Range names, with no check of
        // order, gaps or fragment length, while Graph wants fragments in sequence and refuses
        // out-of-order ranges.
        u.Position = a;
        ms.WriteTo(u);
        if (e + 1 < t) return J(new JsonObject { ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"), ["nextExpectedRanges"] = new JsonArray($"{e + 1}-") }, 202);
        ups.Remove(id);
        var x = Find(id);
        blobs[id] = u.ToArray();
        x.O["size"] = t;
        return J(Out(x), 201);
    }
});
app.Map("/v1.0/{**rest}", async (HttpContext c) =>
{
    var rq = c.Request;
    string a = rq.Headers.Authorization, tok = a != null && a.StartsWith("Bearer ") ? a[7..].Trim() : "", M = rq.Method;
    var ms = new MemoryStream();
    await rq.Body.CopyToAsync(ms);
    var body = ms.ToArray();
    lock (L)
    {
        if (tok == "" || dead.Contains(tok)) return GErr(401, "InvalidAuthenticationToken", "Access token is empty or has expired.");
        seen.Add(tok);
        var s = rq.Path.Value[6..].Split('/').ToList();
        if (s[0] == "me") s.RemoveAt(0);
        else if (s[0] == "users" && s.Count > 1) { if (!Regex.IsMatch(s[1], @"^[\w.+-]+(@[\w.-]+)?$")) return NotFound(); s.RemoveRange(0, 2); }
        int n = s.Count;
        if (n == 0) return NotFound();
        if (s[0] is "drive" or "drives") return Drive(s, M, body, $"{rq.Scheme}://{rq.Host}", rq.Query["@microsoft.graph.conflictBehavior"]);
        if (n >= 3 && s[^2] == "photo" && s[^1] == "$value")
        {
            if (Find(s[^3]) == null) return NotFound();
            if (M == "PUT") { blobs["photo/" + s[^3]] = body; return Results.Ok(); }
            return blobs.TryGetValue("photo/" + s[^3], out var ph) ? Results.Bytes(ph, "image/jpeg") : NotFound();
        }
        if (n % 2 == 0)
        {
            var x = Find(Norm(s[^1]));
            // A single item answers GET only; PATCH or DELETE on it gives 404 here, although Graph
            // updates or deletes the item.
            return x == null || M != "GET" ? NotFound() : J(Out(x));
        }
        string pid = n >= 3 ? Norm(s[^2]) : null, coll = pid != null ? pid + "/" + s[^1] : s[0] == "mailFolders" ? root.Id + "/childFolders" : s[0];
        if (pid != null && Find(pid) == null) return NotFound();
        if (M == "POST")
        {
            var o = Parse(body);
            o.Remove("id");
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            if (s[^1] == "messages")
            {
                if (failCreate > 0)
                {
                    failCreate--;
                    if (abortCreate) { c.Abort(); return Results.Empty; }
                    return GErr(500, "ErrorInternalServerError", "Failure asked for through /stub/fail-create.");
                }
                o["parentFolderId"] = pid ?? wk["drafts"];
                o["createdDateTime"] = now;
                o["receivedDateTime"] ??= now;
                o["hasAttachments"] = false;
            }
            else if (s[^1] is "mailFolders" or "childFolders")
            {
                if (string.IsNullOrEmpty((string)o["displayName"])) return GErr(400, "ErrorInvalidRequest", "displayName is required.");
                if (g.Any(y => y.C == coll && string.Equals((string)y.O["displayName"], (string)o["displayName"], StringComparison.OrdinalIgnoreCase)))
                    return GErr(409, "ErrorFolderExists", "A folder with the specified name already exists.");
                o["parentFolderId"] = pid ?? root.Id;
            }
            else if (pid != null && s[^1] == "contacts") o["parentFolderId"] = pid;
            var it = Add(coll, o);
            if (o["attachments"] is JsonArray at)
            {
                o.Remove("attachments");
                foreach (var t in at) Add(it.Id + "/attachments", (JsonObject)t.DeepClone()).O["size"] = Convert.FromBase64String((string)t["contentBytes"] ?? "").Length;
                o["hasAttachments"] = at.Count > 0;
            }
            return J(Out(it), 201);
        }
        // Any method other than POST or GET on a collection answers 405, so collection-level
        // operations Graph supports are not imitated.
        if (M != "GET") return GErr(405, "ErrorInvalidRequest", "Not supported here.");
        var q = rq.Query;
        IEnumerable<It> r = g.Where(y => y.C == coll);
        // Only one clause of the form "prop eq 'value'" is understood, compared case-insensitively
        // as text; any other $filter is silently ignored and the whole collection comes back,
        // whereas Graph parses full OData filters and rejects what it cannot.
        var fm = Regex.Match(q["$filter"].ToString(), @"^(\w+) eq '(.*)'$");
        if (fm.Success) r = r.Where(y => string.Equals(y.O[fm.Groups[1].Value]?.ToString(), fm.Groups[2].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase));
        string st = q["$search"].ToString().Trim('"');
        // $search is a plain case-insensitive substring test over subject, preview, body content
        // and the sender's JSON, not Graph's KQL search.
        if (st != "") r = r.Where(y => $"{y.O["subject"]} {y.O["bodyPreview"]} {y.O["body"]?["content"]} {y.O["from"]?.ToJsonString()}".Contains(st, StringComparison.OrdinalIgnoreCase));
        var ob = q["$orderby"].ToString().Split(' ');
        // Only the first $orderby property is used and values are compared as strings in ordinal
        // order, so numbers sort by their digits (e.g. "10" before "9"), unlike Graph, which
        // compares typed values and takes several keys.
        if (ob[0] != "") r = ob.Length > 1 && ob[1] == "desc" ? r.OrderByDescending(y => y.O[ob[0]]?.ToString(), StringComparer.Ordinal) : r.OrderBy(y => y.O[ob[0]]?.ToString(), StringComparer.Ordinal);
        // a message list comes ten at a time unless $top says otherwise, with a next link while more remain, as Graph does
        var rest = r.Skip(int.TryParse(q["$skip"], out var sk) ? sk : 0).ToList();
        // Collections other than messages come back whole unless $top is given, while Graph also
        // pages mail folders ten at a time by default.
        int tp = int.TryParse(q["$top"], out var t1) ? t1 : s[^1] == "messages" ? 10 : rest.Count;
        var sel = q["$select"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
        var res = new JsonObject { ["value"] = new JsonArray(rest.Take(tp).Select(y =>
        {
            var o = Out(y);
            foreach (var k in o.Select(p => p.Key).ToList()) if (sel.Length > 0 && k != "id" && k[0] != '@' && !sel.Contains(k)) o.Remove(k);
            return (JsonNode)o;
        }).ToArray()) };
        if (rest.Count > tp) res["@odata.nextLink"] = $"{rq.Scheme}://{rq.Host}{rq.Path}" + QueryString.Create(q.Where(k => k.Key != "$skip").Append(new("$skip", (sk + tp).ToString())));
        return J(res);
    }
});
app.Run();

// drive: /drive or /drives/{id}, then root|items/{id}, an optional ":/path:" and an operation; a file written with
// conflictBehavior "rename" (query of a content PUT, item of an upload session) takes a free name on a clash
IResult Drive(List<string> s, string M, byte[] body, string bse, string cb)
{
    if (s[0] == "drives") { if (s.Count < 2 || s[1] != DRIVE) return NotFound(); s.RemoveRange(0, 2); }
    else s.RemoveAt(0);
    if (s.Count == 0) return J(new JsonObject { ["id"] = DRIVE, ["driveType"] = "business", ["name"] = "OneDrive" });
    var m = Regex.Match(string.Join("/", s), @"^(?:root|items/([^/:]+))(?::/?([^:]*):?)?(?:/([^/]+))?$");
    if (!m.Success) return NotFound();
    string op = m.Groups[3].Value;
    bool mk = op == "createUploadSession" || op == "content" && M == "PUT";
    var x = Find(Norm(m.Groups[1].Success ? m.Groups[1].Value : "root"));
    var parts = m.Groups[2].Value.Split('/', StringSplitOptions.RemoveEmptyEntries);
    bool rn = mk && (op == "content" ? cb : (string)Parse(body)["item"]?["@microsoft.graph.conflictBehavior"]) == "rename";
    for (int i = 0; i < parts.Length && x?.P != null; i++)
        x = (rn && i == parts.Length - 1 ? null : Child(x, parts[i])) ?? (mk ? NewItem(x, parts[i], i < parts.Length - 1, bse) : null);
    if (x?.P == null) return NotFound();
    if (op == "" && M == "GET") return J(Out(x));
    // Only this item is removed; items under a deleted folder stay in the store and remain
    // reachable through items/{id}, whereas Graph deletes a folder together with its contents.
    if (op == "" && M == "DELETE") { g.Remove(x); return Results.NoContent(); }
    if (op == "children" && M == "GET") return J(new JsonObject { ["value"] = new JsonArray(g.Where(y => y.C == x.Id + "/children").Select(y => (JsonNode)Out(y)).ToArray()) });
    if (op == "children" && M == "POST")
    {
        var o = Parse(body);
        string nm = (string)o["name"];
        if (string.IsNullOrEmpty(nm)) return GErr(400, "invalidRequest", "name is required.");
        return Child(x, nm) != null ? GErr(409, "nameAlreadyExists", "An item with this name already exists.") : J(Out(NewItem(x, nm, o["folder"] != null, bse)), 201);
    }
    if (op == "content" && M == "PUT") { blobs[x.Id] = body; x.O["size"] = body.Length; return J(Out(x), 201); }
    // The bytes are sent directly as application/octet-stream, while Graph answers a content GET
    // with a 302 redirect to a download URL.
    if (op == "content" && M == "GET") return blobs.TryGetValue(x.Id, out var bl) ? Results.Bytes(bl) : NotFound();
    if (op == "createUploadSession" && M == "POST")
    {
        ups[x.Id] = new MemoryStream();
        return J(new JsonObject { ["uploadUrl"] = $"{bse}/upload/{x.Id}", ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"), ["nextExpectedRanges"] = new JsonArray("0-") });
    }
    if (op == "invite" && M == "POST")
    {
        var inv = Parse(body);
        var res = new JsonArray();
        // Nothing is sent to the recipients and sendInvitation or message fields are ignored; each
        // recipient only gets a permission object that is also appended to the item's permissions,
        // unlike Graph, which mails invitations when asked.
        foreach (var rc in inv["recipients"]?.AsArray() ?? new JsonArray())
            res.Add(new JsonObject { ["id"] = "perm" + ++gid, ["roles"] = inv["roles"]?.DeepClone(), ["invitation"] = new JsonObject { ["email"] = rc["email"]?.DeepClone(), ["signInRequired"] = inv["requireSignIn"]?.DeepClone() } });
        var pa = x.O["permissions"] as JsonArray ?? (JsonArray)(x.O["permissions"] = new JsonArray());
        foreach (var p in res) pa.Add(p.DeepClone());
        return J(new JsonObject { ["value"] = res });
    }
    return NotFound();
}
It Child(It par, string name) => g.FirstOrDefault(y => y.C == par.Id + "/children" && string.Equals((string)y.O["name"], name, StringComparison.OrdinalIgnoreCase));
// under a free name ("invoice 1.pdf" when "invoice.pdf" is taken); the webUrl escapes each path segment
It NewItem(It par, string name, bool folder, string bse)
{
    string b = Path.GetFileNameWithoutExtension(name), e = Path.GetExtension(name);
    for (int i = 1; Child(par, name) != null; i++) name = b + " " + i + e;
    string p = par.P + "/" + name;
    var o = new JsonObject { ["name"] = name, ["size"] = 0, ["webUrl"] = bse + "/drive/root:" + string.Join("/", p.Split('/').Select(Uri.EscapeDataString)), ["createdDateTime"] = DateTime.UtcNow.ToString("o"),
        ["parentReference"] = new JsonObject { ["driveId"] = DRIVE, ["id"] = par.Id, ["path"] = "/drive/root:" + par.P } };
    o[folder ? "folder" : "file"] = new JsonObject();
    return Add(par.Id + "/children", o, p);
}
It Add(string coll, JsonObject o, string path = null)
{
    o["id"] = "AAMk" + (++gid).ToString("D6");
    var it = new It { C = coll, O = o, P = path };
    g.Add(it);
    return it;
}
It Find(string id) => g.FirstOrDefault(y => y.Id == id);
string Norm(string seg) => wk.TryGetValue(seg.ToLowerInvariant(), out var v) ? v : seg;
JsonObject Parse(byte[] b) => (b.Length > 0 ? JsonNode.Parse(b) as JsonObject : null) ?? new JsonObject();
// a mail folder also tells its counts, as Graph does
JsonObject Out(It x)
{
    var o = (JsonObject)x.O.DeepClone();
    if (x.C.EndsWith("/childFolders"))
    {
        var m = g.Where(y => y.C == x.Id + "/messages").ToList();
        o["childFolderCount"] = g.Count(y => y.C == x.Id + "/childFolders");
        o["totalItemCount"] = m.Count;
        o["unreadItemCount"] = m.Count(y => y.O["isRead"]?.GetValue<bool>() != true);
    }
    return o;
}
IResult GErr(int code, string ec, string msg) => J(new { error = new { code = ec, message = msg } }, code);
IResult NotFound() => GErr(404, "ErrorItemNotFound", "The specified object was not found in the store.");
IResult J(object o, int code = 200) => Results.Json(o, statusCode: code);
object Ok(object data) => new { status = new { code = 200, description = "success" }, data };
IResult Err(int code, string d) => J(new { status = new { code, description = d }, data = new { errorCode = d } }, code);
object FJ(MF f) => new { folderId = f.Id, folderName = f.Name, path = f.Path, folderType = new[] { "Inbox", "Sent", "Drafts", "Trash", "Spam", "Outbox", "Templates" }.Contains(f.Name) ? f.Name : "Folder", isArchived = 0 };
object MJ(MM m)
{
    var e = MimeMessage.Load(m.File);
    var from = e.From.Mailboxes.FirstOrDefault();
    string t = e.Date.ToUnixTimeMilliseconds().ToString(), sum = (e.TextBody ?? "").Trim();
    return new { messageId = m.Id, folderId = m.Fid, subject = e.Subject, sender = from?.Name, fromAddress = from?.Address, toAddress = e.To.ToString(), ccAddress = e.Cc.ToString(),
        summary = sum.Length > 100 ? sum[..100] : sum, receivedTime = t, sentDateInGMT = t, size = new FileInfo(m.File).Length.ToString(), hasAttachment = e.Attachments.Any() ? "1" : "0", status = m.Read ? "1" : "0" };
}
void Load(string dir, string path)
{
    foreach (var d in Directory.GetDirectories(dir).OrderBy(x => x, StringComparer.Ordinal))
    {
        var f = new MF { Id = (++nid).ToString(), Acc = accounts[0].Id, Name = Path.GetFileName(d), Path = path + "/" + Path.GetFileName(d) };
        folders.Add(f);
        foreach (var e in Directory.GetFiles(d, "*.eml").OrderBy(x => x, StringComparer.Ordinal))
            msgs.Add(new MM { Id = (++nid).ToString(), Fid = f.Id, File = e, Read = Path.GetFileName(e).StartsWith("read-") });
        Load(d, f.Path);
    }
}
static string[] Split(string v) => (v ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
static string Tok() => "1000." + Guid.NewGuid().ToString("N");
// the https certificate: PEM at path (key at path.key), made self-signed for 127.0.0.1/localhost when missing
static X509Certificate2 LoadCert(string path)
{
    if (!File.Exists(path) || !File.Exists(path + ".key"))
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("localhost");
        req.CertificateExtensions.Add(san.Build());
        using var c = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllText(path, c.ExportCertificatePem());
        File.WriteAllText(path + ".key", key.ExportPkcs8PrivateKeyPem());
    }
    return X509Certificate2.CreateFromPemFile(path, path + ".key");
}

class MF { public string Id, Acc, Path, Name; }
class MM { public string Id, Fid, File; public bool Read; }
class It { public string C, P; public JsonObject O; public string Id => (string)O["id"]; }
