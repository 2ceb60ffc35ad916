// Stand-in for the program's online services (sign-in, the catalog feed, the update feed, the map
// service and the product storage): POST /login answers the matching user's profile from
// data/users.json, GET serves the files of the data folder.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using StbImageWriteSharp;

namespace Services
{
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataDir;

        public StandInServer(int port, string dataDir)
        {
            _dataDir = Path.GetFullPath(dataDir);
            // Loopback only: the stand-in must never be reachable from other machines.
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        public void Dispose() => _listener.Close();

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception e) { Reply(ctx, 500, "application/json", Error(e.Message)); }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
            if (req.HttpMethod == "POST" && path == "/login")
            {
                Login(ctx);
                return;
            }
            if (req.HttpMethod == "GET" && path == "/maps/api/geocode/json")
            {
                Geocode(ctx);
                return;
            }
            if (req.HttpMethod == "GET" && path == "/maps/api/staticmap")
            {
                StaticMap(ctx);
                return;
            }
            string file = Path.GetFullPath(Path.Combine(_dataDir, path.TrimStart('/')));
            // users.json holds passwords, so it is never served.
            bool inside = file.StartsWith(_dataDir + Path.DirectorySeparatorChar);
            if (req.HttpMethod != "GET" || !inside || !File.Exists(file) || Path.GetFileName(file) == "users.json")
            {
                Reply(ctx, 404, "application/json", Error("not found"));
                return;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string type = ext == ".json" ? "application/json" : ext == ".png" ? "image/png"
                : ext == ".jpg" ? "image/jpeg" : "application/octet-stream";
            Reply(ctx, 200, type, File.ReadAllBytes(file));
        }

        private void Login(HttpListenerContext ctx)
        {
            string email, password;
            try
            {
                using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                using var body = JsonDocument.Parse(reader.ReadToEnd());
                email = body.RootElement.GetProperty("email").GetString();
                password = body.RootElement.GetProperty("password").GetString();
            }
            catch (Exception)
            {
                Reply(ctx, 400, "application/json", Error("Expected JSON with email and password."));
                return;
            }
            using var users = JsonDocument.Parse(File.ReadAllText(Path.Combine(_dataDir, "users.json")));
            foreach (var u in users.RootElement.EnumerateArray())
            {
                if (!string.Equals(u.GetProperty("email").GetString(), email, StringComparison.OrdinalIgnoreCase)
                    || u.GetProperty("password").GetString() != password) continue;
                var profile = new
                {
                    name_surname = u.GetProperty("name_surname").GetString(),
                    firm = u.GetProperty("firm").GetString(),
                    phone = u.GetProperty("phone").GetString(),
                    email = u.GetProperty("email").GetString(),
                };
                Reply(ctx, 200, "application/json", JsonSerializer.SerializeToUtf8Bytes(profile));
                return;
            }
            Reply(ctx, 401, "application/json", Error("Wrong email or password."));
        }

        // Stand-in for the map service that SatelliteMapService calls, in the shapes it reads. The
        // geocoder knows only the places in data/geocode.json; the key is passed on and not checked,
        // since the stand-in has no accounts.
        private void Geocode(HttpListenerContext ctx)
        {
            string address = ctx.Request.QueryString["address"]?.Trim();
            if (string.IsNullOrEmpty(address))
            {
                Reply(ctx, 200, "application/json", JsonSerializer.SerializeToUtf8Bytes(
                    new { status = "INVALID_REQUEST", error_message = "Invalid request. Missing the 'address' parameter." }));
                return;
            }
            using var places = JsonDocument.Parse(File.ReadAllText(Path.Combine(_dataDir, "geocode.json")));
            foreach (var place in places.RootElement.EnumerateArray())
            {
                // An address matches only if it equals a stored one apart from case and the
                // trimmed surrounding spaces. The real geocoder also finds addresses that are
                // partial or written differently.
                if (!string.Equals(place.GetProperty("address").GetString(), address, StringComparison.OrdinalIgnoreCase)) continue;
                var location = new { lat = place.GetProperty("lat").GetDouble(), lng = place.GetProperty("lng").GetDouble() };
                // A result holds only formatted_address and geometry.location, a small part of the
                // fields a real geocoding result carries.
                var result = new { formatted_address = place.GetProperty("formatted_address").GetString(), geometry = new { location } };
                Reply(ctx, 200, "application/json", JsonSerializer.SerializeToUtf8Bytes(new { status = "OK", results = new[] { result } }));
                return;
            }
            Reply(ctx, 200, "application/json", JsonSerializer.SerializeToUtf8Bytes(new { status = "ZERO_RESULTS", results = new object[0] }));
        }

        // A renderer's stand-in: a PNG of the asked size times scale in one plain colour, no imagery.
        private static void StaticMap(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string[] center = (q["center"] ?? "").Split(',');
            string[] size = (q["size"] ?? "").Split('x');
            // Only a numeric LAT,LNG centre passes here, whereas the real static map service also
            // accepts a place name as the centre.
            if (center.Length != 2 || size.Length != 2
                || !double.TryParse(center[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                || !double.TryParse(center[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                || !int.TryParse(q["zoom"], out _)
                || !int.TryParse(size[0], out int w) || !int.TryParse(size[1], out int h) || w <= 0 || h <= 0)
            {
                Reply(ctx, 400, "application/json", Error("Expected center=LAT,LNG, zoom=Z and size=WxH."));
                return;
            }
            int scale = int.TryParse(q["scale"], out int s) && s > 0 ? s : 1;
            w *= scale;
            h *= scale;
            var pixels = new byte[w * h * 3];
            for (int i = 0; i < pixels.Length; i += 3) { pixels[i] = 96; pixels[i + 1] = 112; pixels[i + 2] = 80; }
            using var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, w, h, ColorComponents.RedGreenBlue, png);
            Reply(ctx, 200, "image/png", png.ToArray());
        }

        private static byte[] Error(string message) => JsonSerializer.SerializeToUtf8Bytes(new { error = message });

        private static void Reply(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5057;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            using var server = new StandInServer(port, data);
            Console.WriteLine("Stand-in services on http://127.0.0.1:" + port + "/ (data: " + data + ")");
            // Runs until the host that started it ends it.
            Task.Delay(-1).Wait();
        }
    }
}
