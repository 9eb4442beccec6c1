// Business-server stand-in: the Galbemex MainService (server version, application updates) and
// AuthService (handheld login and logout) methods.
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        const int UpdateChunkSize = 65536;

        static void AddMainService()
        {
            // GET; read both as GetServerVersionResponse (Release) and MainService.ServerVersion (Revision).
            Handlers["MainService/GetServerVersion"] = (s, req) =>
            {
                var v = s.Section("server")["Version"] as JObject ?? new JObject();
                return Ok(new
                {
                    Major = (int?)v["Major"] ?? 0,
                    Minor = (int?)v["Minor"] ?? 0,
                    Build = (int?)v["Build"] ?? 0,
                    Release = (int?)v["Release"] ?? 0,
                    Revision = (int?)v["Release"] ?? 0,
                });
            };

            Handlers["MainService/GetUpdateInformation"] = (s, req) =>
            {
                var app = req.Str("Application");
                var upd = s.FindBy("updates", "Application", app);
                if (upd == null)
                    return Fail($"Det finns ingen uppdatering för programmet '{app}'");
                return Ok(new
                {
                    Application = (string)upd["Application"],
                    Version = upd["Version"],
                    Files = (upd["Files"] as JArray ?? new JArray()).OfType<JObject>().Select(f => new
                    {
                        Filename = (string)f["Filename"],
                        Description = (string)f["Description"],
                        Size = (long)FileBytes(f).Length,
                    }),
                });
            };

            // Files are sent in 64 KiB chunks, Sequence 0, 1, ... as base64.
            Handlers["MainService/GetUpdateFile"] = (s, req) =>
            {
                var app = req.Str("Application");
                var name = req.Str("Filename");
                var seq = req.Int("Sequence");
                var file = (s.FindBy("updates", "Application", app)?["Files"] as JArray)?.OfType<JObject>()
                    .FirstOrDefault(f => ServerState.Same(f["Filename"], name));
                if (file == null)
                    return Fail($"Filen '{name}' finns inte i uppdateringen för '{app}'");
                var bytes = FileBytes(file);
                if (seq < 0 || (long)seq * UpdateChunkSize >= Math.Max(bytes.Length, 1))
                    return Fail($"Del {seq} finns inte för filen '{name}'");
                var part = bytes.Skip(seq * UpdateChunkSize).Take(UpdateChunkSize).ToArray();
                return Ok(new { Application = app, Filename = name, Sequence = seq, BS64Data = Convert.ToBase64String(part) });
            };
        }

        static byte[] FileBytes(JObject file) => Convert.FromBase64String((string)file["Content"] ?? "");

        static void AddAuthService()
        {
            // AuthorizeRequest: Username, Password, HandheldId.
            Handlers["AuthService/Authorize"] = (s, req) =>
            {
                var username = req.Str("Username") ?? "";
                var user = s.FindBy("users", "Username", username);
                if (user == null || (string)user["Password"] != (req.Str("Password") ?? ""))
                    return Fail("Felaktigt användarnamn eller lösenord");

                s.Sessions[username.Trim().ToLowerInvariant()] = req.Str("HandheldId") ?? "";
                return Ok(new
                {
                    Id = (int)user["Id"],
                    Username = (string)user["Username"],
                    Name = (string)user["Name"],
                    Email = (string)user["Email"],
                    Salesman = (string)user["Salesman"],
                    Ourref = (string)user["Ourref"],
                    PrintServiceStandardTemplate = (string)user["PrintServiceStandardTemplate"],
                    ShipmentStandardPrinter = (string)user["ShipmentStandardPrinter"],
                });
            };

            // LogoutRequest: Username, DeviceId, AccessKey. A user without an open session is
            // simply logged out (the server may have restarted since the login).
            Handlers["AuthService/LogOut"] = (s, req) =>
            {
                var username = req.Str("Username") ?? "";
                if (s.FindBy("users", "Username", username) == null)
                    return Fail($"Okänd användare '{username}'");
                s.Sessions.Remove(username.Trim().ToLowerInvariant());
                return Ok();
            };
        }
    }
}
