// A stand-in for the IOTPlatform server (which commands the farm's machines): the Me tab — the user's profile
// edits, password and head image (the file server on :5006), app updates (:7003 and the download servers),
// and the plain pages the app shows in a web view (:5006 drawing, :6021 privacy policy and service agreement).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class MeApi
    {
        public const string HeadImages = "headImages";   // {fileName, userId, bytes (base64), createdTime}
        public const string AppUpdates = "appUpdates";   // AppVersion: {pkgName, version, createdTime, apk (base64)}

        public static void Map(IEndpointRouteBuilder app)
        {
            MapUser(app);
            MapHeadImage(app);
            MapAppUpdates(app);
            MapPages(app);
        }

        // ---- the user's fields and password ----

        private static void MapUser(IEndpointRouteBuilder app)
        {
            // PUT api/v1/user/{field}, a form with one field; Result {status,msg}.
            (string path, string form, string field)[] fields =
            {
                ("nick-name", "nickName", "nickName"),
                ("real-name", "realName", "realName"),
                ("phone", "phone", "phone"),
                ("email", "email", "email"),
                ("wechat", "wechat", "wechat"),
                ("qq", "qq", "qq"),
                ("sign", "sign", "sign"),
                ("head-path", "headPath", "headPath"),
            };
            foreach (var f in fields)
            {
                app.MapPut("/api/v1/user/" + f.path, async (HttpContext ctx, Store store) =>
                {
                    var user = UserApi.Current(ctx, store);
                    if (user == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ctx.Request.HasFormContentType)
                    {
                        return Reply.BadRequest("表单格式错误");
                    }
                    var form = await ctx.Request.ReadFormAsync();
                    if (!form.ContainsKey(f.form))
                    {
                        return Reply.BadRequest("参数无效: " + f.form);
                    }
                    string value = form[f.form];
                    if (f.field == "nickName" && string.IsNullOrWhiteSpace(value))
                    {
                        return Reply.Fail(1, "昵称不能为空");
                    }
                    store.Update(Store.Users, Store.Id(user), u => u[f.field] = value);
                    return Reply.Ok();
                });
            }

            // PUT api/v1/user/password, form srcPassword + dstPassword.
            app.MapPut("/api/v1/user/password", async (HttpContext ctx, Store store) =>
            {
                var user = UserApi.Current(ctx, store);
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                if (!ctx.Request.HasFormContentType)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                var form = await ctx.Request.ReadFormAsync();
                string src = form["srcPassword"];
                string dst = form["dstPassword"];
                if (string.IsNullOrEmpty(dst))
                {
                    return Reply.BadRequest("参数无效: dstPassword");
                }
                if (user.Value<string>("password") != src)
                {
                    return Reply.Fail(1, "原密码错误");
                }
                store.Update(Store.Users, Store.Id(user), u => u["password"] = dst);
                return Reply.Ok();
            });
        }

        // ---- the head image on the file server ----

        private static void MapHeadImage(IEndpointRouteBuilder app)
        {
            // POST User/UpLoadFile?id={uid}, multipart with one file; ImageFileModel {success,status,message,filename,code}.
            app.MapPost("/User/UpLoadFile", async (HttpContext ctx, Store store) =>
            {
                if (!ctx.Request.HasFormContentType)
                {
                    return Reply.Json(new JObject { ["success"] = false, ["status"] = 1, ["message"] = "没有文件", ["code"] = 400 });
                }
                var form = await ctx.Request.ReadFormAsync();
                var file = form.Files.FirstOrDefault();
                if (file == null || file.Length == 0)
                {
                    return Reply.Json(new JObject { ["success"] = false, ["status"] = 1, ["message"] = "没有文件", ["code"] = 400 });
                }
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                string ext = Path.GetExtension(file.FileName);
                string name = Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(ext) ? ".jpg" : ext);
                store.Add(HeadImages, new JObject
                {
                    ["fileName"] = name,
                    ["userId"] = ctx.Request.Query["id"].ToString(),
                    ["bytes"] = Convert.ToBase64String(ms.ToArray()),
                    ["createdTime"] = Json.Now(),
                });
                return Reply.Json(new JObject { ["success"] = true, ["status"] = 0, ["message"] = "", ["filename"] = name, ["code"] = 200 });
            });

            app.MapGet("/images/user/icon/{name}", (string name, Store store) =>
            {
                var image = store.Where(HeadImages, i => i.Value<string>("fileName") == name).FirstOrDefault();
                return image == null ? Results.NotFound() : Results.Bytes(Convert.FromBase64String(image.Value<string>("bytes")), "image/jpeg");
            });
        }

        // ---- app updates ----

        private static void MapAppUpdates(IEndpointRouteBuilder app)
        {
            // GET api/v1/app-updates/{pkg}: EntityResult<AppVersion> {id, pkgName, version, createdTime}.
            app.MapGet("/api/v1/app-updates/{pkg}", (string pkg, Store store) =>
            {
                var update = Latest(store, pkg);
                if (update == null)
                {
                    return Reply.Missing("没有版本");
                }
                var copy = (JObject)update.DeepClone();
                copy.Remove("apk");
                return Reply.Entity(copy);
            });

            // The package itself: ota/sxApp/{pkg}.apk and AppUpdate/PostDownload?fileName={pkg}.apk.
            app.MapGet("/ota/sxApp/{file}", (string file, Store store) => Apk(store, file));
            app.MapGet("/AppUpdate/PostDownload", (HttpContext ctx, Store store) => Apk(store, ctx.Request.Query["fileName"]));
        }

        private static JObject Latest(Store store, string pkg)
        {
            return store.Where(AppUpdates, u => u.Value<string>("pkgName") == pkg)
                .OrderByDescending(u => Version.TryParse(u.Value<string>("version"), out var v) ? v : new Version(0, 0))
                .FirstOrDefault();
        }

        private static IResult Apk(Store store, string file)
        {
            string pkg = Path.GetFileNameWithoutExtension(file ?? "");
            var update = Latest(store, pkg);
            if (update == null)
            {
                return Results.NotFound();
            }
            return Results.Bytes(Convert.FromBase64String(update.Value<string>("apk") ?? ""), "application/vnd.android.package-archive", pkg + ".apk");
        }

        // ---- plain pages shown in a web view ----

        private static void MapPages(IEndpointRouteBuilder app)
        {
            app.MapGet("/Draw/Main/Index", (HttpContext ctx, Store store) =>
            {
                var company = store.Get(Store.Companies, long.TryParse(ctx.Request.Query["companyid"], out var c) ? c : 0);
                string title = ctx.Request.Query["name"].ToString();
                return Page(string.IsNullOrEmpty(title) ? "组态监控画面" : title,
                    "<p>" + System.Net.WebUtility.HtmlEncode(company?.Value<string>("name") ?? "") + "</p>");
            });
            app.MapGet("/PrivatePolycy", () => Page("隐私政策", "<p>本应用仅在提供服务所需的范围内收集和使用您的信息。</p>"));
            app.MapGet("/ServiceAgree", () => Page("服务协议", "<p>使用本应用即表示您同意本服务协议。</p>"));
        }

        private static IResult Page(string title, string body)
        {
            string t = System.Net.WebUtility.HtmlEncode(title);
            return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{t}</title></head><body><h1>{t}</h1>{body}</body></html>",
                "text/html; charset=utf-8");
        }
    }
}
