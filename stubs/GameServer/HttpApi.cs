// Stand-in for the game's servers: the maker's HTTP API (GameHost, http://127.0.0.1:8080 by default). Every answer is JSON
// unless said otherwise. "Credentials" below is the answer TalsavikCredentials.Parse reads, plus the SmartFox configuration:
//   {"talsavikToken","username","password","authType":"0","idUser":long,"idVideoGame":int,"environment","showPubli":bool,
//    "showRewards":bool,"showOfferwalls":bool,"host":"127.0.0.1","port":int,"zone"}
// and an error is {"errorCode":int,"errorMessage"} with the TalsavikCredentials.ErrorCode numbers (1 InvalidToken,
// 4 Maintenance, 5 UserCreationError, 7 InvalidUserPassword, 9 RepeatedEmail, 10 InvalidRegistrationData).
//
// GET  /api/platform/properties/{game}/{env}            global properties: {"properties":[{"code","value":"<JSON text>"}]},
//                                                       one per code of the data file's globalProperties
// GET  /api/platform/configuration/{game}/{env}         {"host","port","zone"}, or error 4 while in maintenance
// GET  /api/platform/maintenance/{game}/{env}           {"maintenance":bool,"message"}
// GET  /api/platform/status/{game}/{env}?talsavikToken= credentials of the saved token, or error 1
// POST /api/platform/login/{game}/{env}                 form email, password: credentials, or error 7
// POST /api/platform/register/{game}/{env}              form email, username, password, gender: credentials of the new
//                                                       account, or error 9 (email or username taken) / 10 (a field missing)
// GET  /facebook/game/token/{fbToken}/{expiry}/         credentials of the account with that Facebook token (created on
//                                                       first use; with talsavikToken=, the token is linked to that account);
//                                                       the same for /accountkit/game/code/{code}/ (the code of an e-mail is
//                                                       "accountkit-code:<e-mail>"; username=, gender= name a new account) and
//                                                       /gplus/game/code/{code}/ (accountKitCode, googlePlusCode)
// POST /api/amazonSNS/createEndPoint                    form idUser?, idDevice, deviceToken...: {"success":true,"endPointArn","uid"}
// GET  /api/user/match/{game}/{env}/link                {"url"} of a match link
// /api/user/... ?talsavikToken= (HTTP 401 for an unknown token): the friends API of Server.Friends.cs, PUT and DELETE sent as
//                                                       POST with the header X-HTTP-Method-Override
// GET  /api/store/skus/{game}/{env}                     {"values":[{"sku","type":"Consumable"}]}: the packs' paymentUids
// GET  /api/campaigns/{game}/decisionPoint/{point}      campaigns v2: the first of the data file's campaignsV2 for the decision
//                                                       point whose code, if it has one, is the code= asked with; else {}
//                                                       (404 for a code= that none has)
// POST /api/campaigns/{game}/show|decision              {} (what the player saw and decided)
// POST /api/{paymentEndpoint}/{game}/                   payment validation, always refused: {"consume":false,"error"}
// GET  /graphicsResources/..., /static/..., *.png/*.jpg a blank 1x1 PNG (image/png)
// Any query parameters beyond those named (device, gameVersion, locale...) are accepted and ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public partial class Server
    {
        private const int InvalidToken = 1, Maintenance = 4, InvalidUserPassword = 7, RepeatedEmail = 9, InvalidRegistrationData = 10;

        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        private void StartHttp(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            HttpPort = port;
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await http.GetContextAsync();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                    {
                        return;
                    }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath.TrimEnd('/');
                var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                var method = request.Headers["X-HTTP-Method-Override"] ?? request.HttpMethod;
                var query = request.QueryString;
                var form = request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()) : query;
                if (path.StartsWith("/graphicsResources/") || path.StartsWith("/static/") || path.EndsWith(".png") || path.EndsWith(".jpg"))
                {
                    response.ContentType = "image/png";
                    response.OutputStream.Write(BlankPng);
                    response.Close();
                    return;
                }
                object answer;
                lock (gate)
                    answer = Route(method, segments, query, form);
                if (answer == null || answer is HttpStatusCode)
                {
                    response.StatusCode = answer == null ? 404 : (int)answer;
                    answer = new { error = (answer == null ? "Not found" : answer.ToString()) + ": " + path };
                }
                var body = JsonSerializer.SerializeToUtf8Bytes(answer);
                response.ContentType = "application/json";
                response.OutputStream.Write(body);
            }
            catch (Exception e)
            {
                Console.WriteLine("GameServer: HTTP {0} failed: {1}", request.Url, e);
                response.StatusCode = 500;
            }
            response.Close();
        }

        private object Route(string method, string[] segments, System.Collections.Specialized.NameValueCollection query, System.Collections.Specialized.NameValueCollection form)
        {
            string At(int index) => index < segments.Length ? segments[index] : null;
            switch (At(0))
            {
                case "facebook":
                    return Credentials(ExternalAccount(a => a.FacebookToken, (a, token) => a.FacebookToken = token, At(3), query), query["environment"]);
                case "accountkit":
                    return Credentials(ExternalAccount(a => a.AccountKitCode ?? "accountkit-code:" + a.Email, (a, code) => a.AccountKitCode = code, At(3), query), query["environment"]);
                case "gplus":
                    return Credentials(ExternalAccount(a => a.GooglePlusCode, (a, code) => a.GooglePlusCode = code, At(3), query), query["environment"]);
                case "api":
                    break;
                default:
                    return null;
            }
            switch (At(1))
            {
                case "platform":
                    switch (At(2))
                    {
                        case "properties":
                            return new Dictionary<string, object>
                            {
                                { "properties", Data.GlobalProperties.Select(property => new Dictionary<string, string>
                                {
                                    { "code", property.Key },
                                    { "value", property.Value.GetRawText().Replace("{httpBase}", "http://127.0.0.1:" + HttpPort) }
                                }).ToList() }
                            };
                        case "configuration":
                            return Data.Maintenance ? Error(Maintenance, Data.MaintenanceMessage) : new Dictionary<string, object> { { "host", "127.0.0.1" }, { "port", SocketPort }, { "zone", Data.Zone } };
                        case "maintenance":
                            return new Dictionary<string, object> { { "maintenance", Data.Maintenance }, { "message", Data.MaintenanceMessage ?? "" } };
                        case "status":
                            var token = query["talsavikToken"];
                            return Credentials(string.IsNullOrEmpty(token) ? null : Data.Users.FirstOrDefault(a => a.Token == token), query["environment"]);
                        case "login":
                            var account = Data.Users.FirstOrDefault(a => a.Email == form["email"] && a.Password == form["password"]);
                            return account == null ? Error(InvalidUserPassword, "Wrong e-mail or password") : Credentials(account, form["environment"]);
                        case "register":
                            return Register(form);
                    }
                    return null;
                case "amazonSNS":
                    return new Dictionary<string, object> { { "success", true }, { "endPointArn", "arn:standin:sns:" + form["idDevice"] }, { "uid", form["idUser"] ?? form["idDevice"] } };
                case "user":
                    var player = Data.Users.FirstOrDefault(a => a.Token != null && a.Token == query["talsavikToken"]);
                    if (player == null)
                        return HttpStatusCode.Unauthorized;
                    if (At(2) == "match" && At(5) == "link")
                        return new Dictionary<string, object> { { "url", "http://127.0.0.1:" + HttpPort + "/match/" + Guid.NewGuid().ToString("N") } };
                    return FriendsApi(player, method, segments.Skip(2).ToArray(), query);
                case "store":
                    return new Dictionary<string, object> { { "values", Packs().Where(pack => pack.ContainsKey("paymentUid"))
                        .Select(pack => new Dictionary<string, string> { { "sku", pack.GetUtfString("paymentUid") }, { "type", "Consumable" } }).ToList() } };
                case "campaigns":
                    return At(3) == "decisionPoint" ? Campaign(At(4), query["code"]) : new Dictionary<string, object>();
                default:
                    return form["transactionId"] != null ? new Dictionary<string, object> { { "consume", false }, { "error", "Payment not validated" } } : null;
            }
        }

        private object Campaign(string decisionPoint, string code)
        {
            var campaign = Data.CampaignsV2.TryGetValue(decisionPoint, out var campaigns)
                ? campaigns.FirstOrDefault(c => !c.TryGetProperty("code", out var own) || own.GetString() == code) : default;
            if (campaign.ValueKind == JsonValueKind.Object)
                return campaign;
            return code == null ? new Dictionary<string, object>() : null;
        }

        private object Register(System.Collections.Specialized.NameValueCollection form)
        {
            var email = form["email"];
            var username = form["username"];
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(form["password"]))
                return Error(InvalidRegistrationData, "Missing e-mail, user name or password");
            if (Data.Users.Any(a => a.Email == email || a.Username == username || a.Nickname == username))
                return Error(RepeatedEmail, "E-mail or user name already registered");
            var account = NewAccount(username);
            account.Email = email;
            account.Password = form["password"];
            account.Gender = form["gender"];
            return Credentials(account, form["environment"]);
        }

        // The account a sign-in service's token or code belongs to: the account of talsavikToken= links it; otherwise a new
        // account (named by username=, else playerN) the first time the token is seen.
        private Account ExternalAccount(Func<Account, string> key, Action<Account, string> setKey, string token, System.Collections.Specialized.NameValueCollection query)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            var linked = query["talsavikToken"] == null ? null : Data.Users.FirstOrDefault(a => a.Token == query["talsavikToken"]);
            var account = Data.Users.FirstOrDefault(a => key(a) == token);
            if (linked != null)
            {
                if (account != null)
                    setKey(account, null);
                setKey(linked, token);
                return linked;
            }
            if (account == null)
            {
                var name = query["username"];
                account = NewAccount(string.IsNullOrEmpty(name) || Data.Users.Any(a => a.Username == name || a.Nickname == name) ? "player" + (Data.Users.Count + 1) : name);
                account.Password = Guid.NewGuid().ToString("N");
                account.Gender = query["gender"];
                setKey(account, token);
            }
            return account;
        }

        private Account NewAccount(string nickname)
        {
            var account = new Account
            {
                TalsavikId = Data.Users.Select(a => a.TalsavikId).DefaultIfEmpty(1000).Max() + 1,
                Username = nickname,
                Nickname = nickname,
                Coins = Data.InitialCoins,
                Credits = Data.InitialCredits,
                New = true
            };
            Data.Users.Add(account);
            return account;
        }

        private object Credentials(Account account, string environment)
        {
            if (account == null)
                return Error(InvalidToken, "Unknown token");
            if (Data.Maintenance)
                return Error(Maintenance, Data.MaintenanceMessage);
            if (string.IsNullOrEmpty(account.Token))
                account.Token = Guid.NewGuid().ToString("N");
            return new Dictionary<string, object>
            {
                { "talsavikToken", account.Token }, { "username", account.Username }, { "password", account.Password }, { "authType", "0" },
                { "idUser", account.TalsavikId }, { "idVideoGame", 1 }, { "environment", environment ?? "" },
                { "showPubli", account.ShowPubli }, { "showRewards", false }, { "showOfferwalls", true },
                { "host", "127.0.0.1" }, { "port", SocketPort }, { "zone", Data.Zone }
            };
        }

        private static object Error(int code, string message) => new Dictionary<string, object> { { "errorCode", code }, { "errorMessage", message ?? "" } };
    }
}
