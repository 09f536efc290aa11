// Stand-in for the ranking portal's web service (POST /api/web/ranking) that the game's ShareRanking
// posts a time-trial record to. It reads the message with the game's own Vigenere cipher and keeps
// each user's best time per track in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RankingServer
{
    public class RankingPortal
    {
        private const string Prefix = "GPRE KAR R ";
        // The same placeholder key string as ShareRanking: it is the protocol's encoding.
        private const string Key = "REPLACE_WITH_RANKING_KEY";

        private class Entry { public string User; public string Time; public double Seconds; public long Order; }
        private readonly Dictionary<string, List<Entry>> tracks = new Dictionary<string, List<Entry>>();
        private long order;
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Takes the whole SMS text ("GPRE KAR R " + cipher) and returns the portal's JSON answer.
        private string Handle(string sms)
        {
            int at = sms == null ? -1 : sms.IndexOf(Prefix, StringComparison.Ordinal);
            if (at < 0) return Error("Mensaje no reconocido.");
            string cipher = sms.Substring(at + Prefix.Length).Trim();
            if (cipher.Length < 13) return Error("Mensaje incompleto.");

            string seed = Key.ToLower().Substring(0, Math.Min(cipher.Length, Key.Length));
            string text = new Vigenere(cipher, seed).Decode();
            text = text.Substring(6, text.Length - 12);   // the six-character salts at each end

            int star = text.LastIndexOf("**", StringComparison.Ordinal);
            if (star < 0) return Error("Mensaje no válido.");
            string[] head = text.Substring(0, star).Split(' ');
            string time = text.Substring(star + 2);
            if (head.Length < 3) return Error("Mensaje no válido.");
            string track = head[head.Length - 1], pin = head[head.Length - 2];
            string user = string.Join(" ", head, 0, head.Length - 2);
            double? seconds = ParseSeconds(time);
            if (user.Length == 0 || pin.Length == 0) return Error("Usuario o PIN no válido.");
            if (track.Length == 0) return Error("Pista desconocida.");
            if (seconds == null) return Error("Tiempo no válido.");

            // The cipher loses the case of a capital that encodes to a digit, so names and tracks
            // are told apart without regard to case.
            lock (tracks)
            {
                if (!tracks.TryGetValue(track.ToLowerInvariant(), out var list)) tracks[track.ToLowerInvariant()] = list = new List<Entry>();
                var mine = list.FirstOrDefault(e => string.Equals(e.User, user, StringComparison.OrdinalIgnoreCase));
                if (mine == null) list.Add(mine = new Entry { User = user, Time = time, Seconds = seconds.Value, Order = order++ });
                else if (seconds.Value < mine.Seconds) { mine.Time = time; mine.Seconds = seconds.Value; mine.Order = order++; }
                list.Sort((a, b) => a.Seconds != b.Seconds ? a.Seconds.CompareTo(b.Seconds) : a.Order.CompareTo(b.Order));
                int pos = list.IndexOf(mine) + 1;
                // The top three, as ShareRanking numbers them; a player below them also gets the row
                // just above its own (when that is not among the three), then its own.
                var rows = list.Take(3).ToList();
                if (pos > 3)
                {
                    if (pos > 4) rows.Add(list[pos - 2]);
                    rows.Add(mine);
                }
                var top = rows.Select(e => new Dictionary<string, string> { ["username"] = e.User, ["best_time"] = e.Time });
                return JsonSerializer.Serialize(new Dictionary<string, object> { ["status"] = "200", ["currentPos"] = pos, ["firstRanking"] = top.ToList() }, Json);
            }
        }

        // "mm:ss:hh" as the game's TimeController shows it, also "m:ss.f", "m:ss" or plain seconds.
        private static double? ParseSeconds(string time)
        {
            var m = Regex.Match(time ?? "", @"^\s*(?:(\d+):)?(\d+)(?:[:.](\d+))?\s*$");
            if (!m.Success) return null;
            double min = m.Groups[1].Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
            double sec = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            double frac = m.Groups[3].Success ? double.Parse("0." + m.Groups[3].Value, CultureInfo.InvariantCulture) : 0;
            return min * 60 + sec + frac;
        }

        private static string Error(string message) =>
            JsonSerializer.Serialize(new Dictionary<string, string> { ["status"] = "403", ["errorMessage"] = message }, Json);

        // Reads the form field "sms" or a JSON body {"sms": ...}; always HTTP 200, as the portal does,
        // since the game reads any HTTP error as a failed connection.
        private async Task<string> HandleRequest(HttpRequest request)
        {
            string sms = null;
            if (request.HasFormContentType) sms = (await request.ReadFormAsync())["sms"];
            else
            {
                string body = await new StreamReader(request.Body).ReadToEndAsync();
                try
                {
                    using var doc = JsonDocument.Parse(body);
                    if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("sms", out var s) && s.ValueKind == JsonValueKind.String)
                        sms = s.GetString();
                }
                catch (JsonException) { }
            }
            return Handle(sms);
        }

        // Builds the web app; the method is matched without regard to case, so the game's WebClient
        // call with "post" reaches it.
        internal static WebApplication Build(string[] args, RankingPortal portal = null)
        {
            portal ??= new RankingPortal();
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.MapMethods("/api/web/ranking", new[] { "POST" }, async (HttpContext ctx) =>
            {
                string answer = await portal.HandleRequest(ctx.Request);
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(answer);
            });
            return app;
        }

        // Starts the portal in-process at url (e.g. "http://127.0.0.1:0" for a free port; the bound
        // address is then in app.Urls). Stop it with app.StopAsync() or DisposeAsync().
        public static WebApplication Start(string url, RankingPortal portal = null)
        {
            var app = Build(new[] { "--urls", url }, portal);
            app.Start();
            return app;
        }
    }

    public static class Program
    {
        public static void Main(string[] args) => RankingPortal.Build(args).Run();
    }
}
