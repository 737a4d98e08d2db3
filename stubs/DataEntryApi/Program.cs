// Stand-in for the combine API server (not the real one): the calls the app makes under
// /api/PlayerCombine/, worked on the users, divisions, positions, combines and athletes of a JSON data
// file (data.json beside it, or the file named by --data), kept in memory and read again when the file
// changes (as an office would change the server's data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var options = new JsonSerializerOptions { PropertyNamingPolicy = null };
var dataFile = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), options);
var loaded = File.GetLastWriteTimeUtc(dataFile);
var tokens = new HashSet<string>();
var sync = new object();

long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
bool LoggedIn(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    lock (sync) return header.StartsWith("Bearer ") && tokens.Contains(header.Substring(7));
}
object AthleteJson(Athlete a, Combine c) => new
{
    a.ID, a.GridId, a.AthleteGUID, CombinesGUID = c.GUID, a.BIB, a.FirstName, a.LastName, a.PositionID, a.PositionName,
    a.VPI, a.Height, a.Reach, a.Vertical, a.Attack, a.Block, a.Swing, a.Agility, a.Acceleration
};

app.MapMethods("/api/PlayerCombine/{**call}", new[] { "GET", "POST", "PUT" }, async (HttpRequest request, string call) =>
{
    call ??= "";
    lock (sync)
        if (File.GetLastWriteTimeUtc(dataFile) != loaded)
        {
            loaded = File.GetLastWriteTimeUtc(dataFile);
            data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), options);
        }
    var query = request.QueryString.Value ?? "";
    if (call.StartsWith("Activate/"))
    {
        var athlete = data.Athletes.FirstOrDefault(a => a.ActivationCode != null && a.ActivationCode == call.Substring(9));
        return athlete == null ? Results.NotFound() : Results.Json(AthleteJson(athlete, data.Combines.First(c => c.ID == athlete.CombineID)), options);
    }
    if (call.StartsWith("GetPlayerCombine/"))
    {
        var athlete = data.Athletes.FirstOrDefault(a => a.GridId.ToString() == call.Substring(17));
        if (athlete == null)
            return Results.NotFound();
        return Results.Json(new { Transcript = new { Transcripts = athlete.Transcripts.Select(t => new { t.Term, Course = new { t.CourseNo } }) } }, options);
    }
    if (call == "Login/")
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic "))
            return Results.Unauthorized();
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
        if (!data.Users.Any(u => u.Username.Equals(pair[0], StringComparison.OrdinalIgnoreCase) && u.Password == pair[1]))
            return Results.Unauthorized();
        var token = Guid.NewGuid().ToString("N");
        lock (sync) tokens.Add(token);
        return Results.Json(token);
    }
    if (!LoggedIn(request))
        return Results.Unauthorized();
    lock (sync)
    {
        if (call.StartsWith("GetCombinesLists"))
        {
            var since = call.Length > 16 ? long.Parse(call.Substring(16)) : -1;
            return Results.Json(data.Combines.Where(c => c.ChangedOn > since).Select(c => new
            {
                c.ID, c.GUID, c.CombineName, c.Location, c.Venue, c.CreatedOn, c.fkDivisionID, c.DateLocked
            }), options);
        }
        if (call == "GetCombineBlockDividion")
            return Results.Json(data.Divisions, options);
        if (call == "GetBasePosition")
            return Results.Json(data.BasePositions, options);
        if (call == "GetPlayerCombineRank" && request.Method == "GET")
        {
            var combine = data.Combines.FirstOrDefault(c => "?combinesGuid" + c.ID == query);
            return combine == null ? Results.NotFound()
                : Results.Json(data.Athletes.Where(a => a.CombineID == combine.ID).Select(a => AthleteJson(a, combine)), options);
        }
        if (call == "GetPlayerCombineRank" && request.Method == "POST")
        {
            var id = Regex.Match(query, @"athleteCombineResultsId=(\d+)").Groups[1].Value;
            var address = Uri.UnescapeDataString(Regex.Match(query, @"emailAddress=([^&]*)").Groups[1].Value);
            if (!data.Athletes.Any(a => a.ID.ToString() == id))
                return Results.NotFound();
            data.Mails.Add(new Mail { AthleteId = int.Parse(id), EmailAddress = address });
            return Results.Json("Mail sent");
        }
    }
    if (call == "Log/" && request.Method == "PUT")
    {
        var updates = await JsonSerializer.DeserializeAsync<List<Athlete>>(request.Body, options);
        lock (sync)
        {
            foreach (var update in updates)
            {
                var athlete = data.Athletes.FirstOrDefault(a => a.AthleteGUID == update.AthleteGUID);
                if (athlete == null)
                    continue;
                athlete.BIB = update.BIB;
                athlete.Height = update.Height; athlete.Reach = update.Reach; athlete.Vertical = update.Vertical;
                athlete.Attack = update.Attack; athlete.Block = update.Block; athlete.Swing = update.Swing;
                athlete.Agility = update.Agility; athlete.Acceleration = update.Acceleration;
                data.Combines.First(c => c.ID == athlete.CombineID).ChangedOn = Now();
            }
        }
        return Results.Json("Synced");
    }
    return Results.NotFound();
});

app.Run();

class Data
{
    public List<User> Users { get; set; } = new();
    public List<Division> Divisions { get; set; } = new();
    public List<BasePosition> BasePositions { get; set; } = new();
    public List<Combine> Combines { get; set; } = new();
    public List<Athlete> Athletes { get; set; } = new();
    public List<Mail> Mails { get; set; } = new();
}

class User { public string Username { get; set; } public string Password { get; set; } }

class Division
{
    public int ID { get; set; }
    public string Category { get; set; }
    public int fkCatagoryID { get; set; }
    public DateTime? CreatedOn { get; set; }
    public DateTime? DeletedOn { get; set; }
    public string DivisionName { get; set; }
}

class BasePosition { public int PositionID { get; set; } public string PositionName { get; set; } }

class Combine
{
    public int ID { get; set; }
    public string GUID { get; set; }
    public string CombineName { get; set; }
    public string Location { get; set; }
    public string Venue { get; set; }
    public DateTime CreatedOn { get; set; }
    public int fkDivisionID { get; set; }
    public DateTime? DateLocked { get; set; }
    /// <summary>Epoch milliseconds of the last change: GetCombinesLists with a timestamp lists those changed after it.</summary>
    public long ChangedOn { get; set; }
}

class Athlete
{
    public int ID { get; set; }
    public int GridId { get; set; }
    public Guid AthleteGUID { get; set; }
    public int CombineID { get; set; }
    public string ActivationCode { get; set; }
    public string BIB { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public int? PositionID { get; set; }
    public string PositionName { get; set; }
    public float VPI { get; set; }
    public float? Height { get; set; }
    public float? Reach { get; set; }
    public float? Vertical { get; set; }
    public float? Attack { get; set; }
    public float? Block { get; set; }
    public float? Swing { get; set; }
    public float? Agility { get; set; }
    public float? Acceleration { get; set; }
    public List<Course> Transcripts { get; set; } = new();
}

class Course { public string Term { get; set; } public string CourseNo { get; set; } }

class Mail { public int AthleteId { get; set; } public string EmailAddress { get; set; } }
