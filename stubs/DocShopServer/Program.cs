// Stand-in for the product's web server (sign-in, SMS codes, pay pages, upgrade check); users in memory; no payment ever completes.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, PropertyNameCaseInsensitive = true };
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
var app = builder.Build();

var version = app.Configuration["version"] ?? "1.0.0.0";
var installer = app.Configuration["installer"] is { Length: > 0 } path ? Path.GetFullPath(path) : null;
var installerName = installer is null ? null : Path.GetFileName(installer);
if (installer is not null && !File.Exists(installer)) Console.WriteLine($"Installer not found: {installer}");

var gate = new object();
var users = new List<User>();
var passwords = new Dictionary<string, string>();
var registerCodes = new Dictionary<string, string>();
var forgotCodes = new Dictionary<string, string>();

long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
IResult Ret(int ret) => Results.Json(new { ret });

async Task<Creds> ReadCreds(HttpRequest request)
{
    try
    {
        return await JsonSerializer.DeserializeAsync<Creds>(request.Body, json) ?? new Creds(null, null, null);
    }
    catch (JsonException)
    {
        return new Creds(null, null, null);
    }
}

IResult SendCode(Dictionary<string, string> codes, string mobile)
{
    var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
    lock (gate) codes[mobile] = code;
    Console.WriteLine($"SMS code for {mobile}: {code}");
    return Ret(0);
}

int CheckCode(Dictionary<string, string> codes, string mobile, string? code)
{
    if (!codes.TryGetValue(mobile, out var expected)) return 600002;
    if (expected != code) return 600001;
    codes.Remove(mobile);
    return 0;
}

app.MapGet("/v1/smsnotify/register/{mobile}", (string mobile) => SendCode(registerCodes, mobile));
app.MapGet("/v1/smsnotify/forgot/{mobile}", (string mobile) => SendCode(forgotCodes, mobile));

app.MapPost("/v1/register", async (HttpRequest request) =>
{
    var c = await ReadCreds(request);
    var mobile = c.Mobilephone ?? "";
    lock (gate)
    {
        if (passwords.ContainsKey(mobile)) return Ret(400001);
        var check = CheckCode(registerCodes, mobile, c.Code);
        if (check != 0) return Ret(check);
        passwords[mobile] = c.Password ?? "";
        users.Add(new User { Id = users.Count + 1, Mobilephone = mobile, RegisterTime = Now() });
        return Ret(0);
    }
});

app.MapPost("/v1/forgot", async (HttpRequest request) =>
{
    var c = await ReadCreds(request);
    var mobile = c.Mobilephone ?? "";
    lock (gate)
    {
        if (!passwords.ContainsKey(mobile)) return Ret(400002);
        var check = CheckCode(forgotCodes, mobile, c.Code);
        if (check != 0) return Ret(check);
        passwords[mobile] = c.Password ?? "";
        return Ret(0);
    }
});

app.MapPost("/v1/login", async (HttpContext context) =>
{
    var c = await ReadCreds(context.Request);
    var mobile = c.Mobilephone ?? "";
    lock (gate)
    {
        if (!passwords.TryGetValue(mobile, out var password)) return Ret(400002);
        if (password != (c.Password ?? "")) return Ret(400003);
        var user = users.First(u => u.Mobilephone == mobile);
        user.LastLoginTime = Now();
        user.LastLoginIp = context.Connection.RemoteIpAddress?.ToString() ?? "";
        return Results.Json(new { ret = 0, data = user });
    }
});

app.MapGet("/v1/user/{id:int}", (int id) =>
{
    lock (gate)
    {
        var user = users.FirstOrDefault(u => u.Id == id);
        return user is null ? Results.NotFound() : Results.Json(new { ret = 0, data = user });
    }
});

IResult PayPage(HttpRequest request, string title)
{
    var html = new StringBuilder($"<html><body><h1>{title}</h1><ul>");
    foreach (var (key, value) in request.Query)
        html.Append($"<li>{WebUtility.HtmlEncode(key)}: {WebUtility.HtmlEncode(value.ToString())}</li>");
    html.Append("</ul><p>This stand-in takes no payment; the order will never be paid.</p></body></html>");
    return Results.Content(html.ToString(), "text/html; charset=utf-8");
}

app.MapGet("/wxpay", (HttpRequest request) => PayPage(request, "WeChat Pay order"));
app.MapGet("/alipay_qrcode", (HttpRequest request) => PayPage(request, "Alipay order"));
app.MapPost("/alipay_query_order", () => Results.Json(new { status = false }));

app.MapGet("/v1/upgrade_check", () => Results.Json(new
{
    ret = 0,
    data = new { version, url = installerName is null ? "" : $"https://www.docshop.example/download/{Uri.EscapeDataString(installerName)}" }
}));

app.MapGet("/download/{name}", (string name) =>
    installer is not null && name == installerName && File.Exists(installer)
        ? Results.File(installer, "application/octet-stream", installerName)
        : Results.NotFound());

app.Run();

record Creds(string? Mobilephone, string? Password, string? Code);

class User
{
    public int Id { get; set; }
    public string Mobilephone { get; set; } = "";
    public int UserType { get; set; }
    public int Points { get; set; }
    public long ExpireTime { get; set; }
    public string LastLoginIp { get; set; } = "";
    public long LastLoginTime { get; set; }
    public long RegisterTime { get; set; }
    public int IsVipAvailable { get; set; }
}
