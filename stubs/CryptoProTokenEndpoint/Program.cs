// Заглушка: замещает конечную точку токенов OpenID КриптоПро (сервис входа здесь не воспроизводится).
// POST /connect/token обменивает код авторизации на токены. Код — это логин, под которым человек
// вошел в КриптоПро: из него выводятся sub, preferred_username и email в id_token.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

var app = WebApplication.CreateBuilder(args).Build();
var clientId = app.Configuration["CryptoPro:ClientId"];
var clientSecret = app.Configuration["CryptoPro:ClientSecret"] ?? string.Empty;

app.MapPost("/connect/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string code = form["code"].ToString();
    if (form["grant_type"] != "authorization_code" || form["client_id"] != clientId || form["client_secret"] != clientSecret
        || string.IsNullOrEmpty(form["redirect_uri"]) || string.IsNullOrEmpty(code))
        return Results.BadRequest(new { error = "invalid_request" });

    string Encode(object value) => Base64UrlTextEncoder.Encode(JsonSerializer.SerializeToUtf8Bytes(value));
    var claims = new Dictionary<string, string>
    {
        ["sub"] = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(code))).ToString(),
        ["preferred_username"] = code,
        ["email"] = $"{code}@cryptopro.test"
    };
    var unsigned = Encode(new { alg = "HS256", typ = "JWT" }) + "." + Encode(claims);
    var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(clientSecret), Encoding.UTF8.GetBytes(unsigned));
    return Results.Json(new Dictionary<string, object>
    {
        ["access_token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        ["token_type"] = "Bearer",
        ["expires_in"] = 300,
        ["id_token"] = unsigned + "." + Base64UrlTextEncoder.Encode(signature)
    });
});

app.Run();
