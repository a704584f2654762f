// A stand-in for the IOTPlatform server (which commands the farm's machines): the answer envelopes.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// The envelopes the app reads: Result {status,msg}, EntityResult {status,msg,result},
    /// ArrayResult {status,msg,result:[]}, PageResult {status,msg,pageCount,recordCount,result:[]}.
    /// Status 0 is success.
    /// </summary>
    public static class Reply
    {
        public static IResult Json(JToken body, int httpStatus = 200)
        {
            return Results.Content(StubServer.Json.Text(body), "application/json; charset=utf-8", null, httpStatus);
        }

        public static IResult Ok(string msg = "")
        {
            return Json(new JObject { ["status"] = 0, ["msg"] = msg });
        }

        public static IResult Fail(int status, string msg)
        {
            return Json(new JObject { ["status"] = status, ["msg"] = msg });
        }

        public static IResult Entity(JToken result)
        {
            return Json(new JObject { ["status"] = 0, ["msg"] = "", ["result"] = result });
        }

        public static IResult Array(IEnumerable<JToken> items)
        {
            return Json(new JObject { ["status"] = 0, ["msg"] = "", ["result"] = new JArray(items) });
        }

        public static IResult Page(IEnumerable<JToken> items, int pageIndex, int pageSize)
        {
            var all = items.ToList();
            if (pageSize <= 0)
            {
                pageSize = all.Count == 0 ? 1 : all.Count;
            }
            if (pageIndex <= 0)
            {
                pageIndex = 1;
            }
            return Json(new JObject
            {
                ["status"] = 0,
                ["msg"] = "",
                ["pageCount"] = (all.Count + pageSize - 1) / pageSize,
                ["recordCount"] = all.Count,
                ["result"] = new JArray(all.Skip((pageIndex - 1) * pageSize).Take(pageSize)),
            });
        }

        /// <summary>Entity not found, as the platform says it: HTTP 200 with a non-zero status.</summary>
        public static IResult Missing(string msg) => Fail(1, msg);

        /// <summary>A bad parameter: HTTP 400, which the app shows as "参数无效".</summary>
        public static IResult BadRequest(string msg)
        {
            return Json(new JObject { ["status"] = 1, ["msg"] = msg }, 400);
        }
    }
}
