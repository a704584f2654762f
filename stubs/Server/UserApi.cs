// A stand-in for the IOTPlatform server (which commands the farm's machines): logging in and the user.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class UserApi
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/api/user/login", LoginAsync);
            app.MapGet("/api/v1/user", (HttpContext ctx, Store store) =>
            {
                var user = Current(ctx, store);
                return user == null ? Reply.Missing("用户不存在") : Reply.Entity(Public(user));
            });
            app.MapGet("/api/v1/users/{id:long}", (long id, Store store) =>
            {
                var user = store.Get(Store.Users, id);
                return user == null ? Reply.Missing("用户不存在") : Reply.Entity(Public(user));
            });
            app.MapGet("/api/v1/user/company", (HttpContext ctx, Store store) =>
            {
                var user = Current(ctx, store);
                var company = user == null ? null : store.Get(Store.Companies, user.Value<long?>("companyId") ?? 0);
                return company == null ? Reply.Missing("企业不存在") : Reply.Entity(company);
            });
        }

        /// <summary>
        /// POST api/user/login, a form: username, password, grant_type=password, client_id, client_secret.
        /// 200 {"access_token","expires_in","token_type":"Bearer","scope"}; anything wrong: 400 {"error","error_description"}.
        /// </summary>
        public static async Task<IResult> LoginAsync(HttpContext ctx, Store store, Tokens tokens)
        {
            if (!ctx.Request.HasFormContentType)
            {
                return LoginError("invalid_request", "表单格式错误");
            }
            var form = await ctx.Request.ReadFormAsync();
            string username = form["username"];
            string password = form["password"];
            string grantType = form["grant_type"];
            string clientId = form["client_id"];
            string clientSecret = form["client_secret"];

            if (grantType != "password")
            {
                return LoginError("unsupported_grant_type", "不支持的授权方式");
            }
            if (!string.IsNullOrEmpty(clientId))
            {
                var client = store.Where(Store.Clients, c => c.Value<string>("clientId") == clientId).FirstOrDefault();
                if (client == null || client.Value<string>("clientSecret") != clientSecret)
                {
                    return LoginError("invalid_client", "客户端无效");
                }
            }
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return LoginError("invalid_grant", "账号或密码错误");
            }
            var user = store.Where(Store.Users,
                u => string.Equals(u.Value<string>("account"), username, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (user == null || user.Value<string>("password") != password)
            {
                return LoginError("invalid_grant", "账号或密码错误");
            }
            if ((user.Value<int?>("validity") ?? 1) == 0)
            {
                return LoginError("invalid_grant", "账号已禁用");
            }
            return Reply.Json(new JObject
            {
                ["access_token"] = tokens.Issue(user, clientId),
                ["expires_in"] = (int)Tokens.Lifetime.TotalSeconds,
                ["token_type"] = "Bearer",
                ["scope"] = "api",
            });
        }

        /// <summary>The user the request's token names.</summary>
        public static JObject Current(HttpContext ctx, Store store) => store.Get(Store.Users, Tokens.UserId(ctx.User));

        /// <summary>A user as the app sees it: everything but the password.</summary>
        public static JObject Public(JObject user)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("password");
            return copy;
        }

        private static IResult LoginError(string error, string description)
        {
            return Reply.Json(new JObject { ["error"] = error, ["error_description"] = description }, 400);
        }
    }
}
