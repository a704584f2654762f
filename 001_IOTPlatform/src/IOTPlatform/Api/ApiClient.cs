/*
 * Wraps the platform's REST endpoints, plus a separate camera service, as async calls that return
 * a status-carrying result object. Platform calls go through m_nomalClient. Each one first puts a
 * Bearer header built from m_token on that shared client, then sends a relative URL, so the client
 * needs a base address. On a 200 response the body text goes to the matching m_descriablize
 * parser. Camera calls go through mthreePartClient, which is created on first use around
 * m_iosHandler, use absolute URLs built from m_ysUrl and carry no Bearer header. Other outcomes
 * map to fixed codes: -2 for 401, 1 for 400 where handled, and -10 for exceptions and any other
 * status.
 */
using IOTPlatform.Model;
using IOTPlatform.Pages;
using IOTPlatform.Services;
using Iiot.Timing.Models;
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using IOTPlatform.Api.Models;
using Iiot.Api.Models;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {
        /// <summary>
        /// 设置值（点）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<Result> SetPointValueAsync(long id, string value)
        {
            // Starts at -10, the same code the other methods use for a network failure, so a
            // missing m_loginPage reports that status with Msg left unset.
            Result result = new Result() { Status = -10 };
            // When m_loginPage is null no request is made and the preset -10 result is returned
            // unchanged.
            if (this.m_loginPage != null)
            {
                // Only the int status from m_loginPage.SetPointValue is kept. Unlike the other
                // methods there is no try/catch here, so an exception from that call reaches the
                // caller.
                result.Status = await m_loginPage.SetPointValue(id, value);
            }
            // Msg is never set on this path, whether or not the delegated call ran.
            return result;
        }


        /// <summary>
        /// 测点值
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<EntityResult<string>> GetPointsValue(int id)
        {
            // Any exception in the block, from header setup, sending, reading or parsing, is
            // swallowed and falls through to the -10 result below.
            try
            {
                // The header is set on the shared client's default headers before every request,
                // so a changed m_token takes effect on the next call, and every request made
                // afterwards through m_nomalClient carries the same header.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The relative path only resolves if m_nomalClient has a BaseAddress. Without one
                // HttpClient throws, the catch swallows it and the caller gets -10.
                var response = await m_nomalClient.GetAsync($"api/v1/points/{id}/value");
                // Only exactly 200 counts as success. Other 2xx codes such as 201 or 204 fall past
                // both branches and end up as -10.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // The raw JSON string is handed to m_descriablize, whose result, including its
                    // own Status and Msg, is returned as is.
                    return m_descriablize.DescriablizeDeviceNetCardFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 gets Status -2 with an empty message, which lets the caller tell an
                    // expired session apart from the -10 network case.
                    return new EntityResult<string>() { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            // Reached after an exception or any status other than 200 or 401, with the fixed
            // network-error message.
            return new EntityResult<string>() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        ///时间选择
        /// </summary>
        /// <param name="id"></param>
        /// <param name="openSpan"></param>
        /// <param name="bOpen"></param>
        /// <returns></returns>
        public async Task<Result> SetPointTimeOpenSpanAsync(int id, int openSpan, bool bOpen)
        {
            // Same status mapping as the methods above: 200 is parsed, 401 gives -2, anything else
            // or an exception gives -10.
            try
            {
                // Stamps the current m_token on the shared client before the PUT, as every
                // m_nomalClient call here does.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Sent as multipart form fields, not JSON. bool.ToString() produces "True" or
                // "False" with a capital letter, so bOpen = true reaches the server as value=True.
                // openSpan is written with the current culture's integer format.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(bOpen.ToString()),"value" },
                        { new StringContent(openSpan.ToString()),"openSpan" },
                    };

                // The id is interpolated straight into the path, so id 12 targets
                // api/v1/points/12/time-span.
                var response = await m_nomalClient.PutAsync($"api/v1/points/{id}/time-span", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // The success body is parsed with the shared modify-result parser, which
                    // several other write calls here also use.
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Session expiry yields -2 with an empty message. Callers needing text for the
                    // user must supply it themselves.
                    return new Result() { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            // Fallback for exceptions and for statuses other than 200 and 401, including 400,
            // which this method does not single out.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 告警处理
        /// </summary>
        /// <param name="id"></param>
        /// <param name="des"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public async Task<Result> AckAlarmAsync(string id, string des, int status)
        {
            // This is one of the calls that, besides 401, also maps a 400 to its own status (1),
            // so callers can tell bad input apart from network trouble.
            try
            {
                // Authorization must be in place before the POST. If m_token is outdated the
                // server's 401 comes back as -2 below.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The body is JSON from the AckAlarm object (status and description) serialized by
                // m_descriablize, not form fields like most other write calls here.
                var mutContent = new StringContent(m_descriablize.SerializeObjectAckAlarm(new AckAlarm()
                {
                    Status = status,
                    Content = des
                }));
                // Replaces the text/plain type that StringContent sets by default, so the server
                // reads the body as JSON. The charset parameter is dropped along with it.
                mutContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // The string id is concatenated into the path unchanged, so it must already be a
                // valid path segment. An id containing "/" would add path levels.
                var response = await m_nomalClient.PostAsync($"api/v1/alarms/" + id + "/ack", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Unlike several sibling methods, the 401 result here carries a ready-made
                    // message asking the user to log in again.
                    return new Result() { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 is reported as Status 1 with an invalid-parameter message rather than
                    // being parsed, so any error detail in the response body is discarded.
                    return new Result() { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            // Exceptions and any status not handled above, for example 500 or 404, end here as
            // -10.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改触发器可用
        /// </summary>
        /// <param name="id"></param>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public async Task<Result> ModifyTriggerEnabledAsync(int id,bool enabled)
        {
            try
            {
                // Refreshes the Bearer header from m_token on the shared client before this PUT.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // A single form field named enabled holding "True" or "False" as produced by
                // bool.ToString().
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                {
                    { new StringContent(enabled.ToString()), "enabled" },
                };

                // PUT to the trigger's enabled sub-resource, for example api/v1/triggers/7/enabled
                // for id 7.
                var response = await m_nomalClient.PutAsync($"api/v1/triggers/{id}/enabled",mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 maps to -2 with an empty message. There is no 400 branch, so a rejected
                    // request becomes -10 below.
                    return new Result() { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            // Network-error fallback for exceptions and unhandled statuses.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改网络禁用可用
        /// </summary>
        /// <param name="id"></param>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public async Task<Result> ModifyDeviceNetworkAsync(int id, bool enabled)
        {
            try
            {
                // Same header refresh as the other m_nomalClient calls, so the shared client
                // carries the latest m_token.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The enabled flag is sent under the form field name network, as "True" or
                // "False".
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                {
                    { new StringContent(enabled.ToString()), "network" },
                };

                // PUT to api/v1/devices/{id}/network, for example api/v1/devices/3/network.
                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/network", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            // Reached after an exception or any status other than 200 and 401.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改设备的任务
        /// </summary>
        /// <param name="id"></param>
        /// <param name="status"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        /// <returns></returns>
        public async Task<Result> PutDeviceAutoTask(int id, int status, float param1, float param2, float param3)
        {
            try
            {
                // Sets the Bearer header from m_token before building and sending the form.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The three float parameters are formatted with float.ToString() in the current
                // culture. Under a culture that uses a comma as decimal separator, 1.5f is sent as
                // "1,5" rather than "1.5". The status integer is sent as its decimal text.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(status.ToString()), "status" },
                        { new StringContent(param1.ToString()), "param1" },
                        { new StringContent(param2.ToString()), "param2" },
                        { new StringContent(param3.ToString()), "param3" },
                    };

                // Targets the auto-task sub-resource of the device, for example
                // api/v1/devices/5/tz-device/auto-task.
                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/tz-device/auto-task", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400 becomes Status 1 with the invalid-parameter message, which separates
                    // rejected values from transport failures.
                    return new Result() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Fallback -10 for exceptions and any other status code.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        /// <returns></returns>
        public async Task<Result> DeleteDevicesAsync(int deviceId)
        {
            try
            {
                // Header refresh is needed here too, because DELETE goes through the same shared
                // client.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // No body is sent. The device is identified only by the id in the path.
                var response = await m_nomalClient.DeleteAsync($"api/v1/devices/{deviceId}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            // Exceptions and statuses other than 200 and 401 collapse into this network-error
            // result.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }

        /// <summary>
        /// 视频
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public async Task<ArrayResult<VideoBrif>> GetVideosAsync(string where)
        {
            try
            {
                // Stamps the current token before the query request.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The where text is appended without URL encoding, so the caller must pass text
                // that is already encoded. An unencoded & or # would split or cut the query, and a
                // null where yields a trailing "where=" with no value.
                var response = await m_nomalClient.GetAsync("api/v1/videos?where=" + where);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // On 200 the body is parsed into an array result of video summaries by
                    // m_descriablize.
                    return m_descriablize.DescriablizeArrayVideoBFFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<VideoBrif>() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Bad-request responses, for example a malformed where clause, come back as
                    // Status 1 with the invalid-parameter message.
                    return new ArrayResult<VideoBrif>() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Network-error fallback for exceptions and unhandled statuses.
            return new ArrayResult<VideoBrif>() { Status = -10, Msg = ("网络异常") };
        }

        /// <summary>
        /// 视频详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<EntityResult<Video>> GetVideoAsync(int id)
        {
            try
            {
                // Sets Authorization from m_token on the shared client before fetching one video.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Fetches a single video by id, for example api/v1/videos/9, and returns an entity
                // result rather than an array.
                var response = await m_nomalClient.GetAsync($"api/v1/videos/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityVideoFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<Video>() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
            }
            catch
            {
            }
            // Any exception or status other than 200 and 401, including 404, ends here as -10.
            return new EntityResult<Video>() { Status = -10, Msg = ("网络异常") };
        }

        /// <summary>
        /// 摄像头 启动
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="deviceSerial"></param>
        /// <param name="channelNo"></param>
        /// <param name="direction"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        public async Task<VideoInit> GetVideoStartAsync(string accessToken, string deviceSerial, int channelNo, int direction,int speed)
        {
            try
            {
                // Every value travels as a multipart form field, including the camera access
                // token, since this client sends no Authorization header. direction and speed are
                // sent as decimal text. A null accessToken or deviceSerial makes StringContent
                // throw, which the catch turns into Code -10.
                MultipartFormDataContent mutContent = new MultipartFormDataContent {
                        { new StringContent(accessToken), "accessToken" },
                        { new StringContent(deviceSerial), "deviceSerial" },
                        { new StringContent(channelNo.ToString()), "channelNo" },
                        { new StringContent(direction.ToString()), "direction" },
                        { new StringContent(speed.ToString()), "speed" },
                    };

                // mthreePartClient is created lazily on first use by any of the three camera
                // calls. After that the same instance is reused, so its handler and any defaults
                // carry over between those calls.
                if (mthreePartClient == null)
                {
                    // Wraps m_iosHandler, so the handler's settings apply to all camera-service
                    // traffic.
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // m_ysUrl and the path are joined by plain concatenation with no separator added,
                // so m_ysUrl must end so that "device/ptz/start" can follow it directly, typically
                // with a trailing slash.
                var response = await this.mthreePartClient.PostAsync(m_ysUrl + "device/ptz/start", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeVideoInitUPJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The camera result type uses Code instead of Status, but keeps the same -2
                    // value for a 401.
                    return new VideoInit() { Code = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new VideoInit() { Code = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Code -10 for exceptions (including null form values) and statuses other than 200,
            // 401 and 400.
            return new VideoInit() { Code = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 摄像头 登录Token
        /// </summary>
        /// <param name="appKey"></param>
        /// <param name="appSecret"></param>
        /// <returns></returns>
        public async Task<VideoToken> GetVideoTokernStartAsync(string appKey, string appSecret)
        {
            try
            {
                // The app key and secret go as plain form fields in the POST body. Both must be
                // non-null, because StringContent throws on null and the catch then returns Code
                // -10.
                var mutContent = new MultipartFormDataContent {
                        { new StringContent(appKey), "appKey" },
                        { new StringContent(appSecret), "appSecret" }
                    };
              
                // Same lazy creation as the other camera calls. Whichever camera method runs first
                // builds the client.
                if (mthreePartClient == null)
                {
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // Posts to the token endpoint under m_ysUrl, joined by plain string concatenation.
                var response = await this.mthreePartClient.PostAsync(m_ysUrl + "token/get", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // On 200 the body is parsed into a VideoToken by m_descriablize. The access
                    // token inside it is what the PTZ start and stop calls expect as their
                    // accessToken argument.
                    return m_descriablize.DescriablizeVideoTokenUPJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new VideoToken() { Code = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new VideoToken() { Code = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Network-error fallback, reported through Code rather than Status.
            return new VideoToken() { Code = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 摄像头 停止
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="deviceSerial"></param>
        /// <param name="channelNo"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public async Task<VideoInit> GetVideoStopAsync(string accessToken, string deviceSerial, int channelNo,int direction)
        {
            try
            {
                // Same form layout as the start call but without a speed field, since stopping
                // needs only the camera, channel and direction.
                var mutContent = new MultipartFormDataContent {
                        { new StringContent(accessToken), "accessToken" },
                        { new StringContent(deviceSerial), "deviceSerial" },
                        { new StringContent(channelNo.ToString()), "channelNo" },
                        { new StringContent(direction.ToString()), "direction" }
                    };
              
                if (mthreePartClient == null)
                {
                    mthreePartClient = new HttpClient(m_iosHandler);
                }
                // Posts to device/ptz/stop under m_ysUrl. The reply is parsed with the same
                // VideoInit parser as the start call.
                var response = await this.mthreePartClient.PostAsync(m_ysUrl + "device/ptz/stop", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeVideoInitUPJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new VideoInit() { Code = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new VideoInit() { Code = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Code -10 for exceptions and any status other than 200, 401 and 400.
            return new VideoInit() { Code = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 新建
        /// </summary>
        /// <param name="name"></param>
        /// <param name="comCode"></param>
        /// <param name="deviceType"></param>
        /// <param name="appKey"></param>
        /// <param name="appSecret"></param>
        /// <param name="channel"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<ResultTypr> PostVideoAsync(string name, string comCode, string deviceType, string appKey, string appSecret, string channel, string url)
        {
            try
            {
                // Creating a video goes through the platform client, so it needs the Bearer token,
                // unlike the camera-service calls.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // All seven values are strings sent as form fields. If any of them is null,
                // StringContent throws before the request is sent and the method returns Status
                // -10 instead of a parameter error.
                var mutContent = new MultipartFormDataContent {
                        { new StringContent(name), "name" },
                        { new StringContent(comCode), "comCode" },
                        { new StringContent(deviceType), "deviceType" },
                        { new StringContent(appKey), "appKey" },
                        { new StringContent(appSecret), "appSecret" },
                        { new StringContent(channel), "channel" },
                        { new StringContent(url), "url" }
                    };
                // POST to the collection URL creates the record. The reply is parsed into
                // ResultTypr rather than Result.
                var response = await m_nomalClient.PostAsync($"api/v1/videos", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    // The success body goes to a dedicated ResultTypr parser, separate from the
                    // modify-result parser used by the update calls.
                    return m_descriablize.DeserializeResultTyprFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ResultTypr() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ResultTypr() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Reached after an exception or any status other than 200, 401 and 400.
            return new ResultTypr() { Status = -10, Msg = ("网络异常") };
        }



        /// <summary>
        /// 修改视频名称
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<Result> ModifyVideoNameAsync(int id, string name)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The new name is the only form field. A null name throws inside StringContent and
                // ends as -10.
                var mutContent = new MultipartFormDataContent {
                        { new StringContent(name), "name" }
                    };
                // PUT to the name sub-resource of the video, for example api/v1/videos/4/name for
                // id 4.
                var response = await m_nomalClient.PutAsync($"api/v1/videos/{id}/name", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // 400, for example a rejected name, becomes Status 1 with the
                    // invalid-parameter message.
                    return new Result() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 删除视频
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Result> DeleteVideoAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Deletes by path id with no body, through the same authorized shared client.
                var response = await m_nomalClient.DeleteAsync($"api/v1/videos/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // 401 gives -2 with an empty message, matching the device delete call rather
                    // than the video calls that supply text.
                    return new Result() { Status = -2, Msg = ("") };
                }
            }
            catch
            {
            }
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 定时计划（分页）
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public async Task<PageResult<TimingPlanDate>> GetTimingPlanPageAsync(int pageIndex,int pageSize)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Paging values are sent as lowercase query parameters pageindex and pagesize, for
                // example pageindex=1&pagesize=20. No range check is done here, so zero or
                // negative values go to the server unchanged.
                var response = await m_nomalClient.GetAsync($"api/timing/v1/timing-plans/page?pageindex={pageIndex}&pagesize={pageSize}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // On 200 the body is parsed into a page result of timing plans.
                    return m_descriablize.DescriablizeTimingPlanGroupsFromJson(result);
                }
            }
            catch
            {
            }
            // This method has no 401 branch, so an expired session also ends here as -10 rather
            // than -2.
            return new PageResult<TimingPlanDate>() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 定时计划
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ArrayResult<Operation>> GetTimingPlanOperationsAsync(long id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Uses the timing API path prefix api/timing/v1 rather than api/v1, under the same
                // base address.
                var response = await m_nomalClient.GetAsync($"api/timing/v1/timing-plans/{id}/operations");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeTimingOperationsGroupsFromJson(result);
                }
            }
            catch
            {
            }
            // Without a 401 branch, an auth failure and a network failure both return -10 here.
            return new ArrayResult<Operation>() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 定时计划测点
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ArrayResult<TimingPoint>> GetTimingPlanPointsAsync(long id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Lists the points attached to one timing plan, identified by its long id.
                var response = await m_nomalClient.GetAsync($"api/timing/v1/timing-plans/{id}/points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeTimingPlanPointsGroupsFromJson(result);
                }
            }
            catch
            {
            }
            // Any non-200 response, including 401, ends here as -10.
            return new ArrayResult<TimingPoint>() { Status = -10, Msg = ("网络异常") };
        }

        /// <summary>
        /// 获取网关人感周期
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ArrayResult<int>> GetFrepointsAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // GET and the matching PUT below share this URL, for example
                // api/v1/devices/2/tz-gateway-frepoints.
                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/tz-gateway-frepoints");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeTimingFrepointsGroupsFromJson(result);
                }
            }
            catch
            {
            }
            // No 401 or 400 handling, so every non-200 outcome returns -10.
            return new ArrayResult<int>() { Status = -10, Msg = ("网络异常") };
        }

        /// <summary>
        /// 改变网关人感周期
        /// </summary>
        /// <param name="id"></param>
        /// <param name="frePoint1"></param>
        /// <param name="frePoint2"></param>
        /// <param name="frePoint3"></param>
        /// <param name="frePoint4"></param>
        /// <returns></returns>
        public async Task<ArrayResult<Integer>> ModifyFrepointsAsync(int id,int frePoint1, int frePoint2, int frePoint3, int frePoint4)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The four values are sent as separate form fields frePoint1 to frePoint4, each as
                // decimal text, in the order given by the parameters.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(frePoint1.ToString()), "frePoint1" },
                        { new StringContent(frePoint2.ToString()), "frePoint2" },
                        { new StringContent(frePoint3.ToString()), "frePoint3" },
                        { new StringContent(frePoint4.ToString()), "frePoint4" },
                    };

                // PUT to the same URL that the read method queries, so a successful write should
                // be visible on the next read.
                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/tz-gateway-frepoints", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeTimingModifyFrepointsGroupsFromJson(result);
                }
            }
            catch
            {
            }
            // Every non-200 response and every exception ends here, reported as an ArrayResult of
            // Integer with Status -10.
            return new ArrayResult<Integer>() { Status = -10, Msg = ("网络异常") };
        }

      

        /// <summary>
        /// 修改开关灯时间
        /// </summary>
        /// <param name="id"></param>
        /// <param name="openTime"></param>
        /// <param name="closeTime"></param>
        /// <returns></returns>
        public async Task<Result> ModifyOperationsTimePathAsync(long id, string openTime, string closeTime)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Both times are passed through as given. No format is checked here, so the server
                // decides whether they are valid, and a 400 becomes Status 1 below. Null values
                // throw in StringContent and end as -10.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(openTime), "openTime" },
                        { new StringContent(closeTime), "closeTime" },
                    };

                // Targets a single operation of a timing plan under the timing API prefix, for
                // example api/timing/v1/operations/11/time.
                var response = await m_nomalClient.PutAsync($"api/timing/v1/operations/{id}/time", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Fallback for exceptions and any status other than 200, 401 and 400.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改定时策略开始时间(系统策略时没有)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="startData"></param>
        /// <returns></returns>
        public async Task<Result> ModifyTimingStartDataPathAsync(long id, string startData)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The parameter startData is sent under the form field name startDate. Its text is
                // forwarded without parsing.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(startData), "startDate" },
                    };

                // PUT to the plan's start-date sub-resource, for example
                // api/timing/v1/timing-plans/6/start-date.
                var response = await m_nomalClient.PutAsync($"api/timing/v1/timing-plans/{id}/start-date", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Exceptions and unhandled statuses end as -10.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改定时策略结束时间(系统策略时没有)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="endData"></param>
        /// <returns></returns>
        public async Task<Result> ModifyTimingEndDataPathAsync(long id, string endData)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The endData text is sent under the form field name endDate, mirroring the
                // start-date call.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(endData), "endDate" },
                    };

                // Same pattern as the start-date call, targeting the end-date sub-resource of the
                // plan.
                var response = await m_nomalClient.PutAsync($"api/timing/v1/timing-plans/{id}/end-date", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改模式
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public async Task<Result> ModifyTimingModePathAsync(long id, int mode)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The mode integer is sent as decimal text. No range is enforced here.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(mode.ToString()), "mode" },
                    };

                // PUT to the plan's mode sub-resource. There is no 401 or 400 branch after it.
                var response = await m_nomalClient.PutAsync($"api/timing/v1/timing-plans/{id}/mode", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
            }
            catch
            {
            }
            // Any non-200 response, including an expired session, returns -10.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改定时策略状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="isEnabled"></param>
        /// <returns></returns>
        public async Task<Result> ModifyTimingIsenabledPathAsync(long id, bool isEnabled)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Sent as "True" or "False" from bool.ToString() under the field name isEnabled.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(isEnabled.ToString()), "isEnabled" },
                    };

                // PUT to the plan's is-enabled sub-resource, for example
                // api/timing/v1/timing-plans/6/is-enabled.
                var response = await m_nomalClient.PutAsync($"api/timing/v1/timing-plans/{id}/is-enabled", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
            }
            catch
            {
            }
            // No 401 branch, so auth failures also report -10 here.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


        /// <summary>
        /// 修改头像
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<Result> ModifyUserHeadImageAsync(string name)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The name parameter is sent as the headPath form field, so the caller passes the
                // image path string, not image bytes.
                MultipartFormDataContent mutContent = new MultipartFormDataContent
                    {
                        { new StringContent(name), "headPath" },
                    };

                // No id in the URL: the server picks the user from the Bearer token set just
                // above, so the token decides whose profile image changes.
                var response = await m_nomalClient.PutAsync($"api/v1/user/head-path", mutContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result() { Status = -2, Msg = ("登录超时，请重新登录") };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result() { Status = 1, Msg = ("参数无效") };
                }
            }
            catch
            {
            }
            // Network-error fallback for exceptions and statuses other than 200, 401 and 400.
            return new Result() { Status = -10, Msg = ("网络异常") };
        }


    }
}
