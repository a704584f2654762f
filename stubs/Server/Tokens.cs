// A stand-in for the IOTPlatform server (which commands the farm's machines): its access tokens.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// Issues and checks the bearer tokens: JWTs signed (HMAC-SHA256) with a key this server
    /// makes when it starts. The app reads the claim "Level" from them.
    /// </summary>
    public sealed class Tokens
    {
        public const string Issuer = "iotplatform-server";
        public const string Audience = "iotplatform-api";
        public static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

        private readonly SymmetricSecurityKey m_key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
        private readonly JwtSecurityTokenHandler m_handler = new JwtSecurityTokenHandler { MapInboundClaims = false };

        public string Issue(JObject user, string clientId)
        {
            var now = DateTime.UtcNow;
            var claims = new[]
            {
                new Claim("sub", Store.Id(user).ToString()),
                new Claim("name", user.Value<string>("account") ?? string.Empty),
                new Claim("Uid", Store.Id(user).ToString()),
                new Claim("CompanyId", (user.Value<long?>("companyId") ?? 0).ToString()),
                new Claim("Level", (user.Value<int?>("level") ?? 100).ToString()),
                new Claim("client_id", clientId ?? string.Empty),
                new Claim("scope", "api"),
            };
            var token = new JwtSecurityToken(Issuer, Audience, claims, now, now + Lifetime,
                new SigningCredentials(m_key, SecurityAlgorithms.HmacSha256));
            return m_handler.WriteToken(token);
        }

        /// <summary>The token's claims, or null when it is missing, forged or out of date.</summary>
        public ClaimsPrincipal Check(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return null;
            }
            try
            {
                return m_handler.ValidateToken(token, new TokenValidationParameters
                {
                    ValidIssuer = Issuer,
                    ValidAudience = Audience,
                    IssuerSigningKey = m_key,
                    ClockSkew = TimeSpan.FromSeconds(30),
                    NameClaimType = "name",
                }, out _);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The user id carried by a checked token ("sub").</summary>
        public static long UserId(ClaimsPrincipal principal)
        {
            return long.TryParse(principal?.FindFirst("sub")?.Value, out var id) ? id : 0;
        }
    }
}
