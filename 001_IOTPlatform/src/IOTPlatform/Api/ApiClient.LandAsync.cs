/*
 * Wraps HTTP calls for weather forecasts, land records, pest-station images, a SIM traffic lookup
 * and linkage rules in async methods that mostly report failure through a returned object instead
 * of throwing. Most methods follow the same path: make sure a client exists, set the Authorization
 * header it needs, send the request, and on 200 read the body as a string and hand it to
 * m_descriablize for parsing. Other statuses are mapped to fixed fallback results. Two clients are
 * shared: mthreePartClient, created lazily around m_iosHandler for absolute third-party URLs, and
 * m_nomalClient, used with relative paths and the bearer m_token. Both clients' default headers
 * are rewritten by the methods that use them, so each request carries whatever was last set on its
 * client.
 */
using IOTPlatform.Api.Models;
using IOTPlatform.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {
        /// <summary>
        /// 获取 15 天的预报
        /// </summary>
        /// <param name="lat">纬度</param>
        /// <param name="lon">经度</param>
        /// <param name="appCode">APPCODE</param>
        public async Task<ALResult<ArrayALDate>> MJWeathe15DaysAsync(double lat, double lon, string appCode)
        {
            // Any exception thrown below, including one from the parse call, is caught by the
            // empty catch, and the method falls through to the -10 result at the end.
            try
            {
                // mthreePartClient is shared by the third-party calls and built only on first use,
                // around m_iosHandler; later calls reuse the same instance.
                if (mthreePartClient == null)
                {
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // The header goes out as "APPCODE <appCode>". It is stored in the client's default
                // headers, so it stays on later requests through mthreePartClient until another
                // method replaces it or clears it, as GetPestImgRecordByIdAsync does.
                mthreePartClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", appCode);
                // lat and lon are turned into text by interpolation, which uses the current
                // culture's number format, so the decimal separator follows the thread's culture
                // settings.
                var data = new Dictionary<string, string>()
                {
                    {"lat",$"{lat}" },
                    {"lon",$"{lon}" }
                };
                // The two pairs are sent as an application/x-www-form-urlencoded body, for example
                // lat=31.2&lon=121.5.
                var content = new FormUrlEncodedContent(data);
                // The absolute endpoint is passed through ComConstants.ServerUrl before the POST.
                // HttpClient does not throw on non-success codes, so the status checks below
                // decide the result.
                var msg = await mthreePartClient.PostAsync(IOTPlatform.Common.ComConstants.ServerUrl("http://aliv8.data.moji.com/whapi/json/aliweather/forecast15days"), content);
                // Only exactly 200 counts as success. Another 2xx code, such as 204, falls through
                // to the -10 result.
                if (msg.StatusCode == HttpStatusCode.OK)
                {
                    var res = await msg.Content.ReadAsStringAsync();
                    // Turning the forecast JSON into ALResult<ArrayALDate> is left entirely to
                    // m_descriablize, and its result is returned unchanged.
                    return m_descriablize.Descriablize15DaysResultFromJson(res);
                }
                else if (msg.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 maps to Code -2 with a re-login message. That is the same number the
                    // land and linkage methods put in Status for 401.
                    return new ALResult<ArrayALDate> { Code = -2, Msg = "登录超时，请重新登录" };
                }
                else if (msg.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 maps to Code 1 with an invalid-parameter message.
                    return new ALResult<ArrayALDate> { Code = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Reached for any other status, for example 404 or 500, and for any caught exception;
            // both give Code -10 with the network-error message.
            return new ALResult<ArrayALDate> { Code = -10, Msg = "网络异常" };
        }
        /// <summary>
        ///  获取短时降水预报
        /// </summary>
        /// <param name="lat">纬度</param>
        /// <param name="lon">经度</param>
        /// <param name="appCode">APPCODE</param>
        public async Task<ALResult<ArraySFCALDate>> ShortforecastAssync(double lat, double lon, string appCode)
        {
            // Same error handling as the 15-day forecast: exceptions end in the -10 result.
            try
            {
                if (mthreePartClient == null)
                {
                    // Same lazy creation as in MJWeathe15DaysAsync, so whichever weather method
                    // runs first creates the shared client.
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // The app code is reapplied on every call, so a different appCode passed in takes
                // effect on this request.
                mthreePartClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", appCode);
                // Same culture-dependent formatting of lat and lon as in the 15-day call.
                var data = new Dictionary<string, string>()
                {
                    {"lat",$"{lat}" },
                    {"lon",$"{lon}" }
                };
                var content = new FormUrlEncodedContent(data);
                // Same form body and status handling as the 15-day call; only the endpoint path
                // and the parser differ.
                var msg = await mthreePartClient.PostAsync(IOTPlatform.Common.ComConstants.ServerUrl("http://aliv8.data.moji.com/whapi/json/aliweather/shortforecast"), content);
                if (msg.StatusCode == HttpStatusCode.OK)
                {
                    var res = await msg.Content.ReadAsStringAsync();
                    // DescriablizeShortResultFromJson turns the body into
                    // ALResult<ArraySFCALDate>.
                    return m_descriablize.DescriablizeShortResultFromJson(res);
                }
                else if (msg.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Code -2, matching the other weather calls.
                    return new ALResult<ArraySFCALDate> { Code = -2, Msg = "登录超时，请重新登录" };
                }
                else if (msg.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ALResult<ArraySFCALDate> { Code = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Fallback for statuses other than 200, 401 and 400, and for swallowed exceptions.
            return new ALResult<ArraySFCALDate> { Code = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 获取 99%的气象灾害预警
        /// </summary>
        /// <param name="lat">纬度</param>
        /// <param name="lon">经度</param>
        /// <param name="appCode">APPCODE</param>
        public async Task<ALResult<ArrayAlertALDate>> AlertforecastAssync(double lat, double lon, string appCode)
        {
            // Third weather call with the same structure; only the path and parser change.
            try
            {
                if (mthreePartClient == null)
                {
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // The APPCODE header is set again here, so the alert call does not depend on which
                // weather call ran before it.
                mthreePartClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", appCode);
                var data = new Dictionary<string, string>()
                {
                    {"lat",$"{lat}" },
                    {"lon",$"{lon}" }
                };
                var content = new FormUrlEncodedContent(data);
                // Same lat/lon form body as the forecast calls, sent to the alert path.
                var msg = await mthreePartClient.PostAsync(IOTPlatform.Common.ComConstants.ServerUrl("http://aliv8.data.moji.com/whapi/json/aliweather/alert"), content);
                if (msg.StatusCode == HttpStatusCode.OK)
                {
                    var res = await msg.Content.ReadAsStringAsync();
                    // DescriablizeAlertResultFromJson turns the body into
                    // ALResult<ArrayAlertALDate>.
                    return m_descriablize.DescriablizeAlertResultFromJson(res);
                }
                else if (msg.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ALResult<ArrayAlertALDate> { Code = -2, Msg = "登录超时，请重新登录" };
                }
                else if (msg.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ALResult<ArrayAlertALDate> { Code = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Code -10 for any other status or caught exception.
            return new ALResult<ArrayAlertALDate> { Code = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 获取 土地列表
        /// </summary>
        /// <param name="id">组织ID</param>
        public async Task<ArrayResult<Land>> GetlandInfoAsync(int id)
        {
            try
            {
                // m_token is copied into m_nomalClient's default headers before each request, so a
                // token replaced elsewhere is picked up by the next call.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The path is relative, so m_nomalClient needs a BaseAddress; without one
                // HttpClient throws InvalidOperationException, which the catch turns into Status
                // -10. For example, id 7 gives api/v1/device-groups/7/lands.
                HttpResponseMessage responseMessage = await m_nomalClient.GetAsync($"api/v1/device-groups/{id}/lands");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // DescriablizeArrayLandsInfoFromJson parses the list into ArrayResult<Land>.
                    return m_descriablize.DescriablizeArrayLandsInfoFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message. There is no 400 branch here, so
                    // 400 falls through to -10.
                    return new ArrayResult<Land> { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for any other status or caught exception.
            return new ArrayResult<Land> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 获取土地详情
        /// </summary>
        /// <param name="landId">土地Id</param>
        public async Task<EntityResult<Land>> GetLandByIdAsync(int landId)
        {
            try
            {
                // Bearer token refreshed from m_token, as in every m_nomalClient call.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // landId is placed directly in the path, for example 12 gives api/v1/lands/12.
                HttpResponseMessage responseMessage = await m_nomalClient.GetAsync($"api/v1/lands/{landId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // DescriablizeEntityLandJson wraps the single land in EntityResult<Land>.
                    return m_descriablize.DescriablizeEntityLandJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2; 400 is not handled separately and ends in -10.
                    return new EntityResult<Land> { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new EntityResult<Land> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 添加土地
        /// </summary>
        /// <param name="name">土地名称</param>
        /// <param name="crop">作物</param>
        /// <param name="region">所在地域</param>
        /// <param name="area">面积</param>
        /// <param name="altitude">海拔</param>
        /// <param name="soilType">土壤类型</param>
        /// <param name="waterType">水质类型</param>
        /// <param name="groupId">组织ID</param>
        public async Task<Result> AddLandsAsync(string name, string crop, string region, string area, string altitude, string soilType, string waterType, int groupId)
        {
            try
            {
                // Bearer header set before the POST, as with the other land calls.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Each field is sent as its own multipart part named after the server field.
                // StringContent throws ArgumentNullException for a null string, so any null
                // argument ends in Status -10 before a request is made. groupId is written as
                // decimal text, for example 12 becomes "12".
                var form = new MultipartFormDataContent
                {
                    { new StringContent(name), "name" },
                    { new StringContent(crop), "crop" },
                    { new StringContent(region), "region" },
                    { new StringContent(area), "area" },
                    { new StringContent(altitude), "altitude" },
                    { new StringContent(soilType), "soilType" },
                    { new StringContent(waterType), "waterType" },
                    { new StringContent($"{groupId}"), "groupId" }
                };
                // The multipart body is posted to the lands collection path.
                HttpResponseMessage responseMessage = await m_nomalClient.PostAsync("api/v1/lands", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Add, delete and every modify call in this file use
                    // DescriablizeModifyResultFromJson, so they all return the plain Result shape.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with the re-login message.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 gives Status 1 with the invalid-parameter message.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 删除土地
        /// </summary>
        /// <param name="id">土地ID</param>
        public async Task<Result> DeleteLandProgramAsync(int id)
        {
            try
            {
                // Bearer header set before the DELETE.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // DELETE sends no body; only the id in the path selects the land.
                HttpResponseMessage responseMessage = await m_nomalClient.DeleteAsync($"api/v1/lands/{id}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // The server's JSON reply is parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message; 400 has no branch and ends in
                    // -10.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 更改土地名称
        /// </summary>
        public async Task<Result> ModifyLandNameAsync(int landId, string name)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Only the changed field is sent, as a one-part multipart form, and the endpoint
                // path names the field; a null name throws here and ends in -10.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(name), "name" }
                };
                // For example, landId 5 gives api/v1/lands/5/name.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/lands/{landId}/name", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result, as for the other modify calls.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with the re-login message.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 gives Status 1 with the invalid-parameter message.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 更改种植作物
        /// </summary>
        public async Task<Result> ModifyLandCropAsync(int landId, string crop)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The crop text is sent as the single part named crop.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(crop), "crop" }
                };
                // The path segment crop selects the field to change.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/lands/{landId}/crop", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 gives Status 1.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 更改土地面积
        /// </summary>
        public async Task<Result> ModifyLandAreaAsync(int landId, string area)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // area is sent as text exactly as given; no numeric check is made here.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(area), "area" }
                };
                // The path segment area selects the field.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/lands/{landId}/area", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 gives Status 1.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 更改土地海拔
        /// </summary>
        public async Task<Result> ModifyLandAltitudeAsync(int landId, string alt)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The parameter alt is sent under the part name altitude, unchecked.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(alt), "altitude" }
                };
                // The path segment altitude selects the field.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/lands/{landId}/altitude", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 gives Status 1.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 更改土壤类型
        /// </summary>
        public async Task<Result> ModifyLandSoilTypeAsync(int landId, string soil)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The part is named soilType, while the path segment below is spelled soil-type;
                // both spellings are needed as written.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(soil), "soilType" }
                };
                // Hyphenated path segment for the soil type field.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/lands/{landId}/soil-type", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 gives Status 1.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改土地描述
        /// </summary>
        public async Task<Result> ModifyLandDescAsync(int landId, string desc)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // desc is sent under the part name description.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(desc), "description" }
                };
                // The path segment description selects the field.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/lands/{landId}/description", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 gives Status 1.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 获取自动虫情站最新一张虫情图片
        /// </summary>
        /// <param name="imei">自动虫情站 IMEI 号</param>
        public async Task<PestImage> GetLastPestImgRecordByIdAsync(string imei)
        {
            // Every failure path here returns an empty PestImage instead of a status code.
            try
            {
                // This call neither creates mthreePartClient nor touches its Authorization header,
                // so another third-party method must have created the client first. If it is still
                // null, the NullReferenceException is caught and an empty PestImage is returned.
                // The imei is appended to the path without escaping.
                HttpResponseMessage responseMessage = await mthreePartClient.GetAsync(IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:8005/pest/image/" + imei));
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // DescriablizeSinglePestImageFromJson parses the latest image record.
                    return m_descriablize.DescriablizeSinglePestImageFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401, 400, other statuses and exceptions all give a PestImage with default
                    // field values.
                    return new PestImage { };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 无效参数;
                    return new PestImage { };
                }

            }
            catch
            {

            }
            // Empty object for other statuses and caught exceptions.
            return new PestImage { };
        }

        /// <summary>
        /// 获取特定虫情机的某段时间内的图片列表
        /// </summary>
        /// <param name="imei">自动虫情站 IMEI 号</param>
        /// <param name="start">开始时间,时间格式： 2017-08-10 08:02:30</param>
        /// <param name="end">结束时间,时间格式： 2017-08-15 08:02:30</param>
        public async Task<List< PestImage>> GetPestImgRecordByIdAsync(string imei, string start, string end)
        {
            // Two requests in sequence: an image count for the range, then the first page of
            // images.
            try
            {
                //判断图片数量
                string param = "pest/image/" + imei + "/count?startTime=" + start + "&endTime="+end;
                // Creates the shared client if no weather call has done so yet.
                if (mthreePartClient == null)
                {
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // Clears any APPCODE header a weather call left on the shared client, so the pest
                // requests go out with no Authorization header.
                mthreePartClient.DefaultRequestHeaders.Authorization = null;
                // start and end are concatenated into the query without explicit escaping, in the
                // form shown in the parameter docs.
                HttpResponseMessage responseMessage = await mthreePartClient.GetAsync(IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:8005/" + param));
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    var json = await responseMessage.Content.ReadAsStringAsync();
                    // Convert.ToInt32 expects the body to be a bare integer such as "42". Any
                    // other body throws FormatException, which the catch turns into an empty list,
                    // so the list request is only sent after the count parses.
                    int count = Convert.ToInt32(json);
                    // The page number and size are constant, so each call fetches page 1 with a
                    // page size of 20.
                    HttpResponseMessage responseMessage2 = await mthreePartClient.GetAsync(IOTPlatform.Common.ComConstants.ServerUrl($"http://203.0.113.10:8005/pest/images/{imei}/?pageNum={1}&pageSize={20}&startTime={start}&endTime={end}"));
                    if (responseMessage2.StatusCode == HttpStatusCode.OK)
                    {
                        string json2 = await responseMessage2.Content.ReadAsStringAsync();
                        // DescriablizePestImageResultFromJson returns the parsed list.
                        return m_descriablize.DescriablizePestImageResultFromJson(json2);
                    }
                    else if (responseMessage2.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // 401 and 400 on the list request give an empty list.
                        return new List<PestImage>();
                    }
                    else if (responseMessage2.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // 无效参数;
                        return new List<PestImage>();
                    }
                }
            }
            catch
            {

            }
            // Also returned when the count request is not 200 and for caught exceptions, so an
            // empty list stands for both "no images" and any failure.
            return new List<PestImage>();
        }
        /// <summary>
        /// Looks up SIM traffic data for one ICCID, signing the request with an uppercased MD5 of
        /// the parameters and a key. There is no try/catch, so network and parsing exceptions reach
        /// the caller.
        /// </summary>
        public async Task<GPRSModel> GetGPRSAsync(string iccid)
        {
            // The same agencyCode value goes into both the signed string and the JSON body.
            string agencyCode = "YOUR_AGENCY_CODE";
            // The string to sign lists agencyCode, iccid and key in that order as name=value pairs
            // joined by &; changing the order or spelling changes the hash.
            string sign = "agencyCode=" + agencyCode + "&iccid=" + iccid + "&key=YOUR_SIGN_KEY";
            // MD5.MD5_32 hashes the string, and the result is uppercased before being used as
            // sign.
            string md5 = MD5.MD5_32(sign).ToUpper();
            // m_descriablize serializes the agencyCode, iccid and sign object into the request
            // body text.
            string str = m_descriablize.SerializeObjectStringFromGPRSObject(new GPRSSendJson { agencyCode = agencyCode, iccid = iccid, sign = md5 });
            // Creates the shared third-party client if no earlier call has.
            if (mthreePartClient == null)
            {
                mthreePartClient = new HttpClient(m_iosHandler);
            }
            // No Content-Type override, so the body goes out with StringContent's default
            // text/plain; charset=utf-8 type. The Authorization header is not touched, so whatever
            // the shared client holds is sent.
            HttpResponseMessage responseMessage = await mthreePartClient.PostAsync(IOTPlatform.Common.ComConstants.ServerUrl("https://iots.shingsou.com/facade/singleGprsInfoQueryIccid"), new StringContent(str));
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                string json = await responseMessage.Content.ReadAsStringAsync();
                // DescriablizeGPRSModelFromJson parses the traffic reply.
                return m_descriablize.DescriablizeGPRSModelFromJson(json);
            }
            else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
            {
                // 400 gives an empty GPRSModel.
                return new GPRSModel { };
            }
            // Every other non-200 status also gives an empty GPRSModel.
            return new GPRSModel { };
        }
        /// <summary>
        /// 获取联动规则集合
        /// </summary>
        /// <param name="pageIndex">索引页</param>
        /// <param name="pageSize">每页数量</param>
        public async Task<PageResult<LinkageBrif>> GetLinkPageAsync(int pageIndex, int pageSize)
        {
            try
            {
                // Bearer header set before the GET.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // pageIndex and pageSize go into the query unchecked, for example 1 and 10 give
                // ...page?pageIndex=1&pageSize=10.
                HttpResponseMessage responseMessage = await m_nomalClient.GetAsync($"api/link/v1/linkages/page?pageIndex={pageIndex}&pageSize={pageSize}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // DescriablizeArrayLinkageBrifFromJson builds the PageResult of brief linkage
                    // entries.
                    return m_descriablize.DescriablizeArrayLinkageBrifFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message; 400 ends in -10.
                    return new PageResult<LinkageBrif> { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new PageResult<LinkageBrif> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 获取联动规则详情
        /// </summary>
        /// <param name="id">规则ID</param>
        public async Task<EntityResult<Link>> GetLinkByIdAsync(int id)
        {
            try
            {
                // Bearer header set before the GET.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The rule id is placed directly in the path.
                HttpResponseMessage responseMessage = await m_nomalClient.GetAsync($"api/link/v1/linkages/{id}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // DescriablizeLinkByIdFromJson wraps the full rule in EntityResult<Link>.
                    return m_descriablize.DescriablizeLinkByIdFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message.
                    return new EntityResult<Link> { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new EntityResult<Link> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 获取设备目标
        /// </summary>
        public async Task<ArrayResult<Models.PointEx>> GetPointAsync()
        {
            try
            {
                // Bearer header set before the GET.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Fetches the whole point list in one request, with no paging parameters.
                HttpResponseMessage responseMessage = await m_nomalClient.GetAsync($"api/v1/points");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // DescriablizePointExFromJson parses the list into
                    // ArrayResult<Models.PointEx>.
                    return m_descriablize.DescriablizePointExFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message.
                    return new ArrayResult<Models.PointEx> { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new ArrayResult<Models.PointEx> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 新增联动
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="devname">设备名</param>
        /// <param name="pointname">点位名</param>
        /// <param name="pointId">点位ID</param>
        /// <param name="condition">触发条件</param>
        /// <param name="param1">条件参数1</param>
        /// <param name="param2">条件参数2</param>
        /// <param name="alarmModel">报警模式</param>
        /// <param name="links">联动设备</param>
        public async Task<Result> PostLinkageAsync(string name, string devname, string pointname, int pointId, int condition, string param1, string param2, int alarmModel, List<LinkPoint>links)
        {
            // Parsing errors while building the body are caught here too, so they end in Status
            // -10 without a request.
            try
            {
                // A missing threshold becomes "0", so the linkage is created with 0 for that
                // parameter.
                if (param1==null)
                {
                    param1="0";
                }
                // Same default for the second threshold.
                if (param2 == null)
                {
                    param2 = "0";
                }
                // Bearer header set before the POST.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Convert.ToSingle parses with the current culture, so "1.5" becomes 1.5f where
                // the decimal separator is a dot. Text that is not a number throws
                // FormatException, and links.ToArray() throws on a null list; both end in Status
                // -10.
                Link link = new Link
                {
                    Name = name,
                    DeviceName = devname,
                    PointName = pointname,
                    Param1 = Convert.ToSingle(param1),
                    Param2 = Convert.ToSingle(param2),
                    PointId = pointId,
                    Condition = condition,
                    AlarmMode = alarmModel,
                    linkPoints= links.ToArray()
                    
                };
                // The Link is serialized by m_descriablize and marked as application/json,
                // replacing StringContent's default text/plain type.
                var httpContent = new StringContent(m_descriablize.SerializeObjectPostLinkagesObject(link));
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // The JSON body is posted to the linkages collection path.
                HttpResponseMessage responseMessage = await m_nomalClient.PostAsync($"api/link/v1/linkages",httpContent);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message; 400 ends in -10.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 新增或删除联动设备
        /// </summary>
        /// <param name="id">联动ID</param>
        /// <param name="links">联动设备</param>
        public async Task<Result> PostLinkPointsAsync(int id, LinkPoint[] links)
        {
            try
            {
                // Bearer header set before the POST.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The array is serialized as given, with no filtering or null check here, and sent
                // as JSON.
                var httpContent = new StringContent(m_descriablize.SerializeObjectPostLinkPointsObject(links));
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // The linkage id in the path selects which rule's devices are replaced or extended
                // by the server.
                HttpResponseMessage responseMessage = await m_nomalClient.PostAsync($"api/link/v1/linkages/{id}/link-points", httpContent);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 修改param1
        /// </summary>
        public async Task<Result> ModifyLinkParam1Async(int id, float param1)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // float.ToString uses the current culture, so 2.5f is sent as "2.5" or "2,5"
                // depending on the thread's culture.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(param1.ToString()), "param1" }
                };
                // The path segment param1 selects the field.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/link/v1/linkages/{id}/param1",form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2; 400 ends in -10.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 修改param2
        /// </summary>
        public async Task<Result> ModifyLinkParam2Async(int id, float param1)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The argument is named param1 but is sent in the part named param2, with the same
                // culture-dependent formatting.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(param1.ToString()), "param2" }
                };
                // The path segment param2 selects the field.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/link/v1/linkages/{id}/param2", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 修改IsEnable
        /// </summary>
        public async Task<Result> ModifyLinkIsEnableAsync(int id, bool isEnable)
        {
            try
            {
                // Bearer header set before the PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // bool.ToString gives "True" or "False", and ToLower turns that into "true" or
                // "false" for the isEnabled part.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(isEnable.ToString().ToLower()), "isEnabled" }
                };
                // The path uses the hyphenated segment is-enabled, while the part name is
                // isEnabled.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/link/v1/linkages/{id}/is-enabled", form);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string json = await responseMessage.Content.ReadAsStringAsync();
                    // Reply parsed into Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(json);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty message.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {

            }
            // Status -10 for other statuses and caught exceptions.
            return new Result { Status = -10, Msg = "网络异常" };
        }
    }
}
