// Stand-in for the mRECORDS cloud service (sign-in and measurement upload; the real service is not available).
// It answers the requests of AbpiMdApp/src/mRECORDS/mRECORDSExtensions.cs and mCLOUDUploader.cs on the
// address in the program's settings (http://127.0.0.1:5080/):
//   POST oauth2/token                           password grant; for a user with a phone number a second step with sms_code
//   GET  api/current_user                       the signed-in user
//   GET  api/current_user/workinggroups/state   the user's own working group and the groups given by --member-of
//   GET  api/patients/unknown_patient?OwnerId=  the placeholder patient of that working group (own or member of)
//   POST api/measurements/createABPI/abi|bp     multipart upload: "file" (the recording) and "data" (JSON summary)
//   GET  ip                                     the caller's address as text and a newline (address echo like icanhazip.com)
// Accounts come from the command line; tokens and pending SMS sign-ins are kept in memory; the SMS code is printed on
// this console in place of an SMS gateway; uploads are written to a folder. --member-of OWNER makes the account before it
// a member of the working group of account OWNER (another --user).
//
//   dotnet run --project stubs/mRECORDSServer -- --user NAME --password PASSWORD [--phone NUMBER] [--member-of OWNER ...]
//                                                [--user ...] [--url http://127.0.0.1:5080/] [--store FOLDER]
//
// oauth2/token refuses with 400 and {"error": code}: EL0001 unknown user name, EL0002 wrong password,
// EL0003 wrong or expired SMS step. A missing, unknown or expired bearer token gets 401.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

const int TokenLifetime = 3600;
var users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
string url = "http://127.0.0.1:5080/";
string store = Path.Combine(AppContext.BaseDirectory, "uploads");
User? current = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--user": users[args[i + 1]] = current = new User(args[i + 1]); break;
        case "--password" when current != null: current.Password = args[i + 1]; break;
        case "--phone" when current != null: current.Phone = args[i + 1]; break;
        case "--member-of" when current != null: current.MemberOf.Add(args[i + 1]); break;
        case "--url": url = args[i + 1]; break;
        case "--store": store = args[i + 1]; break;
        default: Console.Error.WriteLine("Unknown or misplaced argument " + args[i]); return 1;
    }
}
if (users.Count == 0 || users.Values.Any(u => u.Password == null || u.MemberOf.Any(o => !users.TryGetValue(o, out var owner) || owner == u)))
{
    Console.Error.WriteLine("Usage: mRECORDSServer --user NAME --password PASSWORD [--phone NUMBER] [--member-of OWNER ...] [--user ...] [--url URL] [--store FOLDER]");
    return 1;
}
Directory.CreateDirectory(store);

var tokens = new ConcurrentDictionary<string, (User User, DateTime Expires)>();
var pending = new ConcurrentDictionary<string, (User User, string Code, DateTime Expires)>();

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(url);
builder.Logging.ClearProviders();
// The client reads the JSON keys with their exact case (Id, MemberOf, OwnGroup, ...).
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

string NewToken() => RandomNumberGenerator.GetHexString(40);

User? Authorized(HttpRequest request)
{
    string auth = request.Headers.Authorization.ToString();
    return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth[7..], out var t) && t.Expires > DateTime.UtcNow ? t.User : null;
}

// The owner of working group ownerId if the user owns it or is a member of it, else null.
User? GroupOwner(User user, Guid ownerId) =>
    user.Id == ownerId ? user : user.MemberOf.Select(o => users[o]).FirstOrDefault(o => o.Id == ownerId);

object Group(User owner) => new { OwnerId = owner.Id, Owner = new { owner.Id, FullName = owner.Name, Email = owner.Name } };

app.MapPost("/oauth2/token", async (HttpRequest request, HttpResponse response) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "password")
        return Results.BadRequest(new { error = "unsupported_grant_type" });
    User? user;
    if (form.ContainsKey("sms_code"))
    {
        // Second step: the temporary token of the first answer names the pending sign-in; one try per code.
        string auth = request.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ") || !pending.TryRemove(auth[7..], out var p) || p.Expires < DateTime.UtcNow || p.Code != form["sms_code"])
            return Results.BadRequest(new { error = "EL0003" });
        user = p.User;
    }
    else
    {
        if (!users.TryGetValue(form["username"].ToString(), out user))
            return Results.BadRequest(new { error = "EL0001" });
        if (user.Password != form["password"])
            return Results.BadRequest(new { error = "EL0002" });
        if (user.Phone != null)
        {
            string temp = NewToken();
            string code = RandomNumberGenerator.GetInt32(10000).ToString("D4");
            pending[temp] = (user, code, DateTime.UtcNow.AddMinutes(5));
            Console.WriteLine($"SMS to {user.Phone}: mRECORDS code {code}");
            response.Headers["tfa"] = "sms";
            return Results.Ok(new { access_token = temp, token_type = "bearer", expires_in = 300 });
        }
    }
    string token = NewToken();
    tokens[token] = (user, DateTime.UtcNow.AddSeconds(TokenLifetime));
    Console.WriteLine($"{user.Name} signed in");
    return Results.Ok(new { access_token = token, token_type = "bearer", expires_in = TokenLifetime });
});

app.MapGet("/api/current_user", (HttpRequest request) =>
    Authorized(request) is User user ? Results.Ok(new { user.Id, Email = user.Name, PhoneNumber = user.Phone }) : Results.Unauthorized());

// Every user owns one working group, whose OwnerId is the user's Id, and is a member of the groups given by --member-of.
app.MapGet("/api/current_user/workinggroups/state", (HttpRequest request) =>
    Authorized(request) is User user
        ? Results.Ok(new { MemberOf = user.MemberOf.Select(o => Group(users[o])), OwnGroup = Group(user) })
        : Results.Unauthorized());

app.MapGet("/api/patients/unknown_patient", (HttpRequest request) =>
{
    if (Authorized(request) is not User user)
        return Results.Unauthorized();
    if (!Guid.TryParse(request.Query["OwnerId"], out Guid ownerId) || GroupOwner(user, ownerId) is not User owner)
        return Results.Text("Not a member of this working group.", statusCode: 403);
    return Results.Ok(new { Id = owner.UnknownPatientId });
});

app.MapPost("/api/measurements/createABPI/{kind}", async (HttpRequest request, string kind) =>
{
    if (Authorized(request) is not User user)
        return Results.Unauthorized();
    if (kind != "abi" && kind != "bp")
        return Results.NotFound();
    // deviceid is Base64 of the user name's UTF-8 bytes (stubs/PelraDexValidator).
    if (request.Headers["deviceid"] != Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Name)))
        return Results.Text("deviceid does not match the signed-in user.", statusCode: 400);
    if (!request.HasFormContentType)
        return Results.Text("Multipart form data expected.", statusCode: 400);
    var form = await request.ReadFormAsync();
    IFormFile? file = form.Files["file"];
    string data = form["data"].ToString();
    if (file == null || data.Length == 0)
        return Results.Text("The parts \"file\" and \"data\" are required.", statusCode: 400);
    Guid ownerId, patientId;
    try
    {
        using JsonDocument summary = JsonDocument.Parse(data);
        ownerId = summary.RootElement.GetProperty("OwnerId").GetGuid();
        patientId = summary.RootElement.GetProperty("PatientId").GetGuid();
    }
    catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is FormatException)
    {
        return Results.Text("\"data\" is not a measurement summary.", statusCode: 400);
    }
    if (GroupOwner(user, ownerId) is not User owner)
        return Results.Text("Not a member of this working group.", statusCode: 403);
    if (patientId != owner.UnknownPatientId)
        return Results.Text("Unknown patient.", statusCode: 400);
    Guid id = Guid.NewGuid();
    using (FileStream stream = File.Create(Path.Combine(store, $"{id}.{kind}.file")))
        await file.CopyToAsync(stream);
    await File.WriteAllTextAsync(Path.Combine(store, $"{id}.{kind}.json"), data);
    Console.WriteLine($"{user.Name} uploaded {kind} measurement {id} ({file.Length} bytes) to the group of {owner.Name}");
    return Results.Ok(new { Id = id });
});

// The program fetches its address for the X-Client-IP header from an address echo.
app.MapGet("/ip", (HttpContext context) => Results.Text(context.Connection.RemoteIpAddress + "\n"));

Console.WriteLine($"mRECORDS stand-in on {url}, {users.Count} user(s), uploads in {store}");
app.Run();
return 0;

class User(string name)
{
    public string Name { get; } = name;
    public string? Password { get; set; }
    public string? Phone { get; set; }
    public List<string> MemberOf { get; } = []; // names of the owners of the working groups the user is a member of
    // Ids follow from the name, so they stay the same when the stand-in is restarted.
    public Guid Id { get; } = NameGuid("user:" + name);
    public Guid UnknownPatientId { get; } = NameGuid("unknown patient:" + name);

    static Guid NameGuid(string text) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text)));
}
