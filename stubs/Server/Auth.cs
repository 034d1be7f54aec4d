// Stands in for the app's backend: its sign-in machinery. Salted PBKDF2 password hashes and HS256 JWT
// tokens whose "unique_name" claim is the user id (the app reads it with JwtSecurityTokenHandler).
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace Server
{
    public static class Auth
    {
        const int Iterations = 100_000;

        public static void SetPassword(UserAccount account, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            account.PasswordSalt = Convert.ToBase64String(salt);
            account.PasswordHash = Convert.ToBase64String(Hash(password, salt));
        }

        public static bool CheckPassword(UserAccount account, string password)
        {
            if (password == null || account.PasswordHash == null)
                return false;
            var hash = Hash(password, Convert.FromBase64String(account.PasswordSalt));
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(account.PasswordHash));
        }

        static byte[] Hash(string password, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);

        public static string IssueToken(State state, string userId)
        {
            var now = DateTime.UtcNow;
            var token = new JwtSecurityToken(
                claims: new[] { new Claim("unique_name", userId) },
                notBefore: now,
                expires: now + state.TokenLifetime,
                signingCredentials: new SigningCredentials(Key(state), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        // The user id of a token signed by this server (expired ones too when checkLifetime is false),
        // or null.
        public static string TokenUser(State state, string token, bool checkLifetime)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            try
            {
                var parameters = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ValidateLifetime = checkLifetime,
                    ClockSkew = TimeSpan.Zero,
                    IssuerSigningKey = Key(state),
                };
                new JwtSecurityTokenHandler().ValidateToken(token, parameters, out var validated);
                var userId = ((JwtSecurityToken)validated).Claims.FirstOrDefault(c => c.Type == "unique_name")?.Value;
                return userId != null && state.Read(() => state.UserById(userId)) != null ? userId : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The user of the call's Bearer token; null when it is missing, invalid or expired.
        public static string UserId(HttpContext ctx)
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            var state = ctx.RequestServices.GetRequiredService<State>();
            return TokenUser(state, header.Substring(7).Trim(), true);
        }

        // null when the call's token is the given user's; else 401 (no valid token) or 403 (another user).
        public static IResult Refuse(HttpContext ctx, string userId)
        {
            var caller = UserId(ctx);
            if (caller == null)
                return Results.StatusCode(401);
            return caller == userId ? null : Results.StatusCode(403);
        }

        static SymmetricSecurityKey Key(State state) => new SymmetricSecurityKey(Convert.FromBase64String(state.JwtKey));
    }
}
