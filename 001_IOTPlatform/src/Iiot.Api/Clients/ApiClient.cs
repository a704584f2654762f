/*
 * Wraps the platform's REST endpoints for LED devices and timed programs, plus one external
 * weather lookup, as async methods that return a result object instead of throwing. Every platform
 * call follows the same path: put the bearer token from m_token on the shared m_nomalClient, send
 * the request, and on 200 hand the body text to the matching m_descriablize deserializer. A 401
 * maps to Status -2 and, where handled, a 400 maps to Status 1. Every other status, and any
 * exception from sending or parsing, falls through the empty catch to Status -10 with the "network
 * error" message. Each call reads m_token when it runs, so a new token takes effect on the next
 * request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IOTPlatform.Api.Models;
using IOTPlatform.Services;
using Plugin.Media.Abstractions;
using Iiot.Timing.Models;
using Microsoft.AspNetCore.SignalR.Client;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {
        //获得LED设备的区域点阵信息
        public async Task<ArrayResult<LedRegionPoint>> GetLEDRegionPointsAsync(int Id, int regionId)
        {
            // Returns the point list of one region of one LED device. A status other than 200 or
            // 401, such as 404 or 500, does not return inside the try and ends at the -10 result
            // below, so callers see a server error and a lost connection the same way.
            try
            {
                // The header is set on the shared client's DefaultRequestHeaders rather than on a
                // single request message, so it stays on m_nomalClient for every later request
                // until another method overwrites it. Every method in this class repeats this step
                // first.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The path is relative, so it resolves against the client's base address. With Id
                // 5 and regionId 2 the request goes to api/v1/leds/5/regions/2/points.
                var httpResponse = await m_nomalClient.GetAsync($"api/v1/leds/{Id}/regions/{regionId}/points");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    // The deserializer reads the server's own Status and Msg from the JSON, and
                    // they pass straight through to the caller. If parsing throws, the catch turns
                    // it into -10.
                    var model = m_descriablize.DescriablizeLEDRegionsPointsFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // -2 is the session-expired code used across this class. Here Msg is left
                    // empty, unlike the rename, colour and add methods, which supply a
                    // login-timeout message.
                    var resultModel = new ArrayResult<LedRegionPoint>()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            // Shared fallback for exceptions and for any status not handled above. The message
            // reads "network error".
            return new ArrayResult<LedRegionPoint>() { Status = -10, Msg = "网络异常" };
        }


        //获得LED设备信息
        public async Task<EntityResult<LEDValue>> GetLEDEntityAsync(int Id)
        {
            // Fetches a single LED device record, with the same status mapping as the
            // region-points call.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var httpResponse = await m_nomalClient.GetAsync($"api/v1/leds/{Id}");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    // The body is parsed with the LEDValue entity deserializer. A 200 whose body
                    // is not the expected JSON throws inside it and ends at -10.
                    var model = m_descriablize.DescriablizeLEDEntityGroupsFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new EntityResult<LEDValue>()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new EntityResult<LEDValue>() { Status = -10, Msg = "网络异常" };
        }


        //修改LED设备的亮度
        public async Task<Result> ModifyLEDBrightnessAsync(int id, int bright)
        {
            // Sends the new brightness as a single multipart form field named brightness through
            // PUT. The reply is read as the generic modify result.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Convert.ToString on an int gives its decimal text, so 80 becomes "80". No range
                // check is made here, so any int, including a negative one, reaches the server.
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( Convert.ToString(bright) ), "brightness" }
                };

                // Only 200 and 401 have branches of their own. A 400 for an out-of-range value
                // ends at -10 like a network failure.
                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/brightness", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    // All modify, add and delete calls share DescriablizeModifyResultFromJson.
                    // Their success or failure after a 200 therefore comes from the Status in the
                    // server body, not from the HTTP status.
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改LED设备是否显示名称
        public async Task<Result> ModifyLEDShowNameAsync(int id, bool showName)
        {
            // Turns showing the device name on or off with one PUT field.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Convert.ToString on a bool yields "True" or "False" with a capital first letter,
                // and that text is what the server receives in showName.
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( Convert.ToString(showName) ), "showName" }
                };

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/show-name", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改LED设备切换时间
        public async Task<Result> ModifyLEDSwitchTimeAsync(int id, int switchTime)
        {
            // Sets how long the device waits before switching, sent as plain integer text. No unit
            // conversion happens, so the caller's value goes to the server unchanged.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( Convert.ToString(switchTime) ), "switchTime" }
                };

                // With id 3 the request goes to api/v1/leds/3/switch-time, carrying one form part
                // named switchTime.
                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/switch-time", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改LED设备名称
        public async Task<Result> ModifyLEDNameAsync(int id, string name)
        {
            // Unlike most setters here, renaming separates a 400 response, which maps to Status 1,
            // from other failures.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The name is sent unchanged. A null name makes the StringContent constructor
                // throw before any request, and the catch turns that into -10.
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( name ), "name" }
                };

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/name", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // This -2 result carries the "login timed out, please log in again" text,
                    // ready for direct display.
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };

                    return resultModel;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Status 1 with "invalid parameter" marks a request the server rejected,
                    // distinct from both -2 and -10.
                    var resultModel = new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //开机
        public async Task<Result> ModifyLEDPowerUpAsync(int id)
        {
            // Powers the device on. Only the final path segment distinguishes it from the
            // power-off call below.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // Null content sends the PUT with no body, so the id in the path is the only
                // input.
                var httpResponse = await m_nomalClient.PutAsync ($"api/v1/leds/{id}/power-up", null);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //关机
        public async Task<Result> ModifyLEDPowerOffAsync(int id)
        {
            // Powers the device off with the same body-less PUT shape as power-up.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/power-off", null);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改LED设备名称颜色
        public async Task<Result> ModifyLEDNameColorAsync(int id, int nameColor)
        {
            // Sends the name colour as the decimal text of the int, so 255 becomes "255". How the
            // server reads that number is not handled here.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( Convert.ToString(nameColor) ), "nameColor" }
                };

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/name-color", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };

                    return resultModel;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    var resultModel = new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改LED设备文本颜色
        public async Task<Result> ModifyLEDFontColorAsync(int id, int fontColor)
        {
            // Same request shape as the name-colour call. A 400 here has no branch of its own and
            // ends at the -10 result.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( Convert.ToString(fontColor) ), "fontColor" }
                };

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/font-color", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //添加LED设备
        public async Task<Result> LEDAddAsync(string name, string comCode, int switchTime, string protocol,
            int regionCount, int screenCount, int nameColor, int fontColor, bool showName, bool showTime, string model)
        {
            // Creates an LED device from eleven form fields posted to the collection path. The
            // parsed result is named model1 because the parameter model already holds the device
            // model text sent in the last field.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Each field is a separate text part. The bools go out as "True" or "False" and
                // the ints as decimal text. Any null string argument throws in StringContent and
                // ends at -10 without a request being sent.
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( name), "name" },
                    { new StringContent( comCode ), "comCode" },
                    { new StringContent( Convert.ToString(switchTime) ), "switchTime" },
                    { new StringContent( protocol ), "protocol" },
                    { new StringContent( Convert.ToString(regionCount) ), "regionCount" },
                    { new StringContent( Convert.ToString(screenCount) ), "screenCount" },
                    { new StringContent( Convert.ToString(nameColor) ), "nameColor" },
                    { new StringContent( Convert.ToString(fontColor) ), "fontColor" },
                    { new StringContent( Convert.ToString(showName) ), "showName" },
                    { new StringContent( Convert.ToString(showTime) ), "showTime" },
                    { new StringContent( model ), "model" }
                };

                // No device id is sent. The request targets the collection root and the reply is
                // the generic modify result.
                var httpResponse = await m_nomalClient.PostAsync($"api/v1/leds", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model1 = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model1;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };

                    return resultModel;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    var resultModel = new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //添加LED设备区域点阵信息
        public async Task<Result> PostLEDRegionPoints(int id, int regionId, PostLEDPoint point)
        {
            // Adds one point to a region by posting a JSON body. There is no 401 or 400 branch, so
            // an expired token also returns -10 rather than -2.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // m_descriablize turns the PostLEDPoint into JSON text. StringContent built from a
                // string alone is labelled text/plain, so the next line replaces the content type
                // with application/json so the server parses the body as JSON.
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromPostLedPointsObject(point));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
             

                var httpResponse = await m_nomalClient.PostAsync($"api/v1/leds/{id}/regions/{regionId}/points", content);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model1 = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model1;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //添加LED设备区域的设备组
        public async Task<Result> PostLEDRegionsGroups(int id, int regionId, List<int> pointIds)
        {
            // Posts a list of point ids to create a group in the region. As with the point post,
            // any non-200 status ends at -10.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                MultipartFormDataContent multipartFormData = new MultipartFormDataContent();
                // Each id becomes its own form part under the same name pointIds, so [3, 7] sends
                // two parts, "3" and "7", which the server can collect as one list. An empty list
                // posts a body with no parts, and a null list throws in foreach and ends at -10.
                foreach (int pointId in pointIds)
                {
                    multipartFormData.Add(new StringContent(pointId.ToString()), "pointIds");
                }

                var httpResponse = await m_nomalClient.PostAsync($"api/v1/leds/{id}/regions/{regionId}/groups", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(strJson);
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改LED设备区域点阵信息
        public async Task<Result> PutLEDRegionPoints(int id, int region, int ledPointId, PostLEDPoint point)
        {
            // Replaces one existing point, chosen by ledPointId in the path, with the JSON form of
            // point. It uses the same serializer as the post, so both calls send the same shape.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);


                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromPostLedPointsObject(point));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // With id 5, region 2 and ledPointId 9 the request goes to
                // api/v1/leds/5/regions/2/points/9.
                var httpResponse = await m_nomalClient.PutAsync($"api/v1/leds/{id}/regions/{region}/points/{ledPointId}", content);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model1 = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model1;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //删除LED
        public async Task<Result> DeleteLEDAsync(int id)
        {
            // Deletes the whole device by id. The body of a 200 is still parsed as a modify
            // result, so its Status comes from the server.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var httpResponse = await m_nomalClient.DeleteAsync($"api/v1/leds/{id}");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model1 = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model1;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //删除LED设备区域点阵信息
        public async Task<Result> DeleteLEDPointsAsync(int id, int regionId, int pointId)
        {
            // Removes a single point, addressed by device, region and point id in the path. It
            // maps statuses the same way as the device delete.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var httpResponse = await m_nomalClient.DeleteAsync($"api/v1/leds/{id}/regions/{regionId}/points/{pointId}");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model1 = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model1;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }

        #region 定时程序部分

        //获取定时程序分页信息
        public async Task<PageResult<TimingPrograms>> GetTimingProgramPageAsync(int pageIndex, int pageSize, string where)
        {
            // Fetches one page of timed programs. There is no 401 branch, so an expired token
            // returns -10 here.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The where text goes into the query string as given, with no URL encoding. With
                // pageIndex 2, pageSize 20 and an empty where, the request path is
                // api/v1/timing-programs/page?pageindex=2&pagesize=20&where=.
                var httpResponse = await m_nomalClient.GetAsync($"api/v1/timing-programs/page?pageindex={pageIndex}&pagesize={pageSize}&where={where}");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    // The page deserializer fills the paged result, including its Status and Msg,
                    // from the body.
                    var model = m_descriablize.DescriablizeTimingProgramGroupsFromJson(strJson);

                    return model;
                }
            }
            catch { }

            return new PageResult<TimingPrograms>() { Status = -10, Msg = "网络异常" };
        }

        //获取定时程序信息
        public async Task<EntityResult<TimingPrograms>> GetTimingGroupAsync(long Id)
        {
            // Loads one timed program by its long id through the entity deserializer.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var httpResponse = await m_nomalClient.GetAsync($"api/v1/timing-programs/{Id}");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeEntityTimingProgramGroupFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new EntityResult<TimingPrograms>()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new EntityResult<TimingPrograms>() { Status = -10, Msg = "网络异常" };
        }

        //获取定时程序项集合
        public async Task<ArrayResult<TimingItem>> GetTimingItemGroupAsync(long Id, int Channel)
        {
            // Lists the items of a program for one channel. The channel is a path segment between
            // the program id and items, so Id 12 and Channel 1 request
            // api/v1/timing-programs/12/1/items.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var httpResponse = await m_nomalClient.GetAsync($"api/v1/timing-programs/{Id}/{Channel}/items");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeArrayTimingItemsFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new ArrayResult<TimingItem>()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new ArrayResult<TimingItem>() { Status = -10, Msg = "网络异常" };
        }

        //添加定时程序
        public async Task<Result> AddTimingProgramAsync(string name, long gatewayId, int weekMode, string description)
        {
            // Creates a timed program bound to a gateway. weekMode is sent as integer text for the
            // server to read. Only 200 has a branch, so 401 and 400 both end at -10.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // A null name or description throws in StringContent before any request is sent.
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( name ), "name" },
                    { new StringContent( Convert.ToString(gatewayId) ), "gatewayId" },
                    { new StringContent( Convert.ToString(weekMode) ), "weekMode" },
                    { new StringContent( description ), "description" }
                };

                var httpResponse = await m_nomalClient.PostAsync($"api/v1/timing-programs", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //添加定时程序项
        public async Task<Result> AddTimingProgramItemsAsync(long Id, int openTime, int openSpan, int channel, long pointId)
        {
            // Adds one item to program Id. openTime, openSpan, channel and pointId are sent as
            // decimal text with no conversion, so they must already be in the form the server
            // expects.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( Convert.ToString(openTime) ), "openTime" },
                    { new StringContent( Convert.ToString(openSpan) ), "openSpan" },
                    { new StringContent( Convert.ToString(channel) ), "channel" },
                    { new StringContent( Convert.ToString(pointId) ), "pointId" }
                };

                // The program id goes in the path and the item fields go in the form, as four
                // parts.
                var httpResponse = await m_nomalClient.PostAsync($"api/v1/timing-programs/{Id}/items", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改定时程序名称
        public async Task<Result> ModifyTimingProgramsNameAsync(long Id, string name)
        {
            // Renames a timed program with one PUT field, mapping 401 to -2 with an empty message.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( name ), "name" }
                };

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/timing-programs/{Id}/name", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //修改定时程序工作模式
        public async Task<Result> ModifyTimingProgramsWeekModeAsync(long Id, int weedMode)
        {
            // The parameter is spelled weedMode, but the form field sent is named weekMode, and
            // that field name is what the server sees.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormData = new MultipartFormDataContent
                {
                    { new StringContent( Convert.ToString(weedMode) ), "weekMode" }
                };

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/timing-programs/{Id}/week-mode", multipartFormData);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //发布程序
        public async Task<Result> ModifyTimingProgramsSendAsync(long Id)
        {
            // Publishes the program with a body-less PUT to the send path. Start and stop below
            // use the same shape with different final segments.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/timing-programs/{Id}/send", null);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //停止程序
        public async Task<Result> ModifyTimingProgramsStopAsync(long Id)
        {
            // Stops a running program. The call is the same as publish except for the stop
            // segment.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/timing-programs/{Id}/stop", null);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //启动程序
        public async Task<Result> ModifyTimingProgramsStartAsync(long Id)
        {
            // Starts the program through the start segment, with the same status mapping as stop.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var httpResponse = await m_nomalClient.PutAsync($"api/v1/timing-programs/{Id}/start", null);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //删除一个定时程序
        public async Task<Result> DeleteTimingProgramAsync(int id)
        {
            // Takes the id as int, unlike the long ids of the other program calls, so it accepts
            // only ids within int range.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var httpResponse = await m_nomalClient.DeleteAsync($"api/v1/timing-programs/{id}");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model1 = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model1;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }


        //删除一个定时程序项
        public async Task<Result> DeleteTimingProgramItemsAsync(long id, long itemId)
        {
            // Removes one item, addressed by both the program id and the item id, as in
            // api/v1/timing-programs/12/items/40.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var httpResponse = await m_nomalClient.DeleteAsync($"api/v1/timing-programs/{id}/items/{itemId}");

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    var model1 = m_descriablize.DescriablizeModifyResultFromJson(strJson);

                    return model1;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var resultModel = new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };

                    return resultModel;
                }
            }
            catch { }

            return new Result() { Status = -10, Msg = "网络异常" };
        }
        #endregion

        /// <summary>
        /// Posts a latitude and longitude to an external weather-condition endpoint, using an app
        /// code in place of the platform token. The reply is parsed into ALResult, whose Code field
        /// takes the role Status has elsewhere.
        /// </summary>
        public async Task<ALResult<ALDate>> MJWeatherConditionAsync(double lat, double lon, string appCode)
        {
            try
            {
                // The client is created on the first call and then reused, so every later weather
                // request shares m_iosHandler and the same default header set.
                if (mthreePartClient == null)
                {
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // The APPCODE scheme puts the caller's app code in the Authorization header.
                // Because it sits on the client's default headers, each call replaces the previous
                // code.
                mthreePartClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", appCode);
                // double.ToString() without arguments formats with the current culture, so the
                // decimal separator sent for lat and lon follows the device's locale.
                var keyValuePairs = new Dictionary<string, string>
                {
                    { "lat",  lat.ToString() },
                    { "lon", lon.ToString() }
                };

                // FormUrlEncodedContent sends the pairs as application/x-www-form-urlencoded, for
                // example lat=31.2&lon=121.5 under a culture that uses a dot.
                var content = new FormUrlEncodedContent(keyValuePairs);

                // The absolute address is passed through ComConstants.ServerUrl first, and the
                // string it returns is the address actually called.
                var httpResponse = await mthreePartClient.PostAsync(IOTPlatform.Common.ComConstants.ServerUrl("https://aliv8.data.moji.com/whapi/json/aliweather/condition"), content);

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var strJson = await httpResponse.Content.ReadAsStringAsync();
                    // This call uses its own deserializer because the reply is not in the
                    // platform's Status and Msg envelope.
                    var model = m_descriablize.DescriablizeALResultFromJson(strJson);

                    return model;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 from this endpoint still maps to -2 with the login-timeout text, the
                    // same code the platform calls use for an expired session.
                    var resultModel = new ALResult<ALDate>()
                    {
                        Code = -2,
                        Msg = "登录超时，请重新登录"
                    };

                    return resultModel;
                }
                else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 maps to Code 1, matching the invalid-parameter convention of the
                    // platform methods.
                    var resultModel = new ALResult<ALDate>()
                    {
                        Code = 1,
                        Msg = "参数无效"
                    };

                    return resultModel;
                }
            }
            catch { }

            // Exceptions and any other status end here with Code -10 and the "network error"
            // message.
            return new ALResult<ALDate>() { Code = -10, Msg = "网络异常" };
        }
    }
}
