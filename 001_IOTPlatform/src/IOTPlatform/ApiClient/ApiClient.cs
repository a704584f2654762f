/*
 * Wraps a REST service for water-fertilizer devices, gateways and device types in async methods.
 * Each method turns one HTTP call into a result object carrying a Status code and a Msg. Every
 * call puts the shared m_token on m_nomalClient as a Bearer header and sends a request to a
 * relative path. On 200 the body string goes to m_descriablize for parsing; write methods first
 * serialize their model through the same m_descriablize. Other replies become fixed codes: 401
 * gives -2, 400 gives 1 where checked, and anything else, including a thrown exception, gives -10
 * with 网络异常 ("network error").
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IOTPlatform.Api.Models;
using Iiot.Api.Models;
using IOTPlatform.Services;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {
        /// <summary>
        /// Lists the gateways of one device. Only 200 and 401 are checked, so a 400 or any other
        /// status falls through to the -10 result instead of a parameter error.
        /// </summary>
        public async Task<ArrayResult<SFJGateway>> GetWaterFertilizerGatewaysAsync(int deviceId)
        {
            // The try covers the whole exchange, including reading and parsing the body, so an
            // exception from the deserializer also comes out as the -10 result rather than
            // reaching the caller.
            try
            {
                // The header is written to the client's default headers on each call, so whatever
                // m_token holds at that moment is sent. A token changed between calls is picked up
                // by the next request of any method here.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The path has no scheme or host, so HttpClient resolves it against the client's
                // BaseAddress. For example, deviceId 12 gives
                // api/mqtt/v1/water-fertilizers/12/gateways.
                var res = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/gateways");
                // Only an exact 200 counts as success. Another 2xx such as 201 or 204 is not
                // matched and ends in the -10 result.
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    // The whole body is read as one string before parsing. The object
                    // m_descriablize builds from it is returned unchanged, so its Status and Msg
                    // are whatever that reader sets.
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerSFJGatewayFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 becomes Status -2, so callers can tell a rejected token from a network
                    // failure. This list method leaves Msg with no text, while most methods
                    // further down fill in 登录超时，请重新登录 ("login timed out, please log in again").
                    return new ArrayResult<SFJGateway>
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {

            }
            // Reached both when the status was neither 200 nor 401 and when anything in the try
            // threw. So -10 with 网络异常 ("network error") also covers server errors and not-found
            // replies where the network itself worked.
            return new ArrayResult<SFJGateway>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Same flow as the gateway list, against the sensor-points path. Only 200 and 401 are
        /// mapped; every other status gives -10.
        /// </summary>
        public async Task<ArrayResult<SFJDevicePoint>> GetWaterFertilizerSensorPointsAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 5 gives api/mqtt/v1/water-fertilizers/5/sensor-points.
                var res = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/sensor-points");
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerControlPointsFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Status -2 with no message text, as in the gateway list. A caller that shows
                    // Msg to the user gets nothing to display here.
                    return new ArrayResult<SFJDevicePoint>
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {

            }
            return new ArrayResult<SFJDevicePoint>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Fetches one WfmConfig, so the result is an EntityResult rather than an ArrayResult. It
        /// is the first method here that also maps a 400 Bad Request, to Status 1.
        /// </summary>
        public async Task<EntityResult<WfmConfig>> GetWaterFertilizerWFMConfigDataAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 8 gives api/mqtt/v1/water-fertilizers/8/wfm-config.
                var res = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/wfm-config");
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeSFJWfmConfigFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Unlike the two list methods above, this 401 result carries the message
                    // 登录超时，请重新登录 ("login timed out, please log in again").
                    return new EntityResult<WfmConfig>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Status 1 with 参数无效 ("invalid parameter") reports a 400 reply. It is the only
                    // positive Status built in this class; the others are -2 and -10.
                    return new EntityResult<WfmConfig>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            // Any other status, or an exception such as a timeout or a parse failure, ends here
            // with -10.
            return new EntityResult<WfmConfig>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Reads the device-type list. It takes no device id and calls the api/v1 path rather than
        /// the api/mqtt/v1 paths used by every other method here.
        /// </summary>
        public async Task<ArrayResult<DeviceType>> GetIotDeviceTypeAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var res = await m_nomalClient.GetAsync("api/v1/device-types");
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    // The body goes to the page-result reader for device types, and its
                    // ArrayResult<DeviceType> is returned as is.
                    return m_descriablize.DescriablizePageResultDeviceTypeFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Status -2 without message text. Only 200 and 401 are told apart here, so a
                    // 400 ends as -10.
                    return new ArrayResult<DeviceType>
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {

            }
            return new ArrayResult<DeviceType>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Fetches the alarms of one device between start and end. Both arrive as strings and are
        /// placed into the query string.
        /// </summary>
        public async Task<ArrayResult<SFJAlarm>> GetWaterFertilizerAlarmsDataAsync(int deviceId, string start, string end)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // start and end are interpolated exactly as given, with no formatting applied
                // here. For example, deviceId 3, start "s" and end "e" give
                // api/mqtt/v1/water-fertilizers/3/alarms?startDate=s&endDate=e.
                var res = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/alarms?startDate={start}&endDate={end}");
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeSFJAlarmsFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 here carries the re-login message, unlike the device-type and gateway
                    // lists.
                    return new ArrayResult<SFJAlarm>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 reply becomes Status 1 with the invalid-parameter message, kept apart
                    // from the -10 catch-all.
                    return new ArrayResult<SFJAlarm>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new ArrayResult<SFJAlarm>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Lists the groups of one rounding program. pId is a string and goes into the path as
        /// given.
        /// </summary>
        public async Task<ArrayResult<SFJRoundingGroup>> GetSFJRoundProgramGroupsAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 7 and pId "p1" give
                // api/mqtt/v1/water-fertilizers/7/rounding-programs/p1/groups.
                var res = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}/groups");
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeSFJRoundingProgramGroupsFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJRoundingGroup>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Status 1 for a 400, as in the other methods that check it.
                    return new ArrayResult<SFJRoundingGroup>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            // Covers exceptions and every status other than 200, 401 and 400.
            return new ArrayResult<SFJRoundingGroup>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Queries the gateways/unlinked-screen path. The path carries no device id, so this call
        /// passes no device scope to the server.
        /// </summary>
        public async Task<ArrayResult<SFJGatewayBrif>> GetWaterFertilizerGatewayUnlinkedScreenAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var res = await m_nomalClient.GetAsync("api/mqtt/v1/gateways/unlinked-screen");
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerSFJGatewayBrifFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Only 200 and 401 are handled here; a 401 gives -2 with no message text.
                    return new ArrayResult<SFJGatewayBrif>
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {

            }
            return new ArrayResult<SFJGatewayBrif>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Creates a group under a rounding program. The group is serialized to JSON and posted,
        /// and the reply is read as a plain Result.
        /// </summary>
        public async Task<Result> PostSFJRoundProgramGroupsAsync(int deviceId, string pId, SFJRoundingGroup roundGroup)
        {
            try
            {
                // Serialization runs inside the try, so if it throws for roundGroup, the caller
                // gets -10 rather than an exception.
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromRoundGroupObject(roundGroup));
                // Replaces StringContent's default text/plain content type so the body is labelled
                // as JSON.
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Posts to the same groups path that GetSFJRoundProgramGroupsAsync reads.
                // PutSFJRoundProgramGroupsAsync appends the group's Id to this path.
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}/groups", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    // On 200, every write method that returns Result passes the body to
                    // DescriablizeModifyResultFromJson and returns its Result.
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Builds a Formula from separate values and posts it to the device's formulas. For
        /// example, name "A", ecValue 1.5, phValue 6.0, time 30 and bucket 2 are sent as one JSON
        /// object, with 30 in StirTime and 2 in Bucket.
        /// </summary>
        public async Task<Result> PostFormulaDataAsync(int deviceId, string name, double ecValue, double phValue, int time, int bucket)
        {
            try
            {
                // No range checks are made on ecValue, phValue, time or bucket before sending. If
                // the server answers 400, the caller sees Status 1.
                var formula = new Formula
                {
                    Name = name,
                    EcValue = ecValue,
                    PhValue = phValue,
                    StirTime = time,
                    Bucket = bucket
                };
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromFormulaObject(formula));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Posts to the formulas collection; PutFormulaDataAsync uses the same path plus
                // the formula id.
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/formulas", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Asks the server for a hardware sync-down for one device. The request has no body and the
        /// reply is read as ResultTypr.
        /// </summary>
        public async Task<ResultTypr> PostSyncDownHardwareAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Passing null content makes PostAsync send the POST without a body. The device is
                // identified only by deviceId in the path.
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/sync-down/hardware", null);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    // Uses DeserializeResultTyprFromJson rather than the modify-result reader,
                    // matching the ResultTypr return type.
                    return m_descriablize.DeserializeResultTyprFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ResultTypr
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ResultTypr
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            // The fallback is also a ResultTypr, so callers of both sync methods read the same
            // Status values as everywhere else.
            return new ResultTypr
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Same as the hardware sync, against the software path. It also sends no body and returns
        /// a ResultTypr.
        /// </summary>
        public async Task<ResultTypr> PostSyncDownSoftwareAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 4 gives
                // api/mqtt/v1/water-fertilizers/4/sync-down/software.
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/sync-down/software", null);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeResultTyprFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ResultTypr
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ResultTypr
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new ResultTypr
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Adds a land to the device by posting the serialized SFJLand to the lands collection.
        /// PutWaterFertilizerLandAsync below updates one land by landId.
        /// </summary>
        public async Task<Result> AddWaterFertilizerLandAsync(int deviceId, SFJLand land)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromSFJLandObject(land));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 6 gives api/mqtt/v1/water-fertilizers/6/lands.
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/lands", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Adds a trigger the same way, posting the serialized SFJTrigger to the device's triggers
        /// path.
        /// </summary>
        public async Task<Result> AddWaterFertilizerTriggerAsync(int deviceId, SFJTrigger trigger)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromSFJTriggerObject(trigger));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 6 gives api/mqtt/v1/water-fertilizers/6/triggers.
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/triggers", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Creates a common program by posting the serialized SFJCommonProgram.
        /// PutCommonProgramDataAsync later replaces one by pId.
        /// </summary>
        public async Task<Result> PostCommonProgramDataAsync(int deviceId, SFJCommonProgram program)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromCommonProgramObject(program));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/common-programs", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Creates a rounding program. Its groups are not part of this call; they are sent
        /// separately through the rounding-programs/{pId}/groups methods.
        /// </summary>
        public async Task<Result> PostRoundProgramDataAsync(int deviceId, RoundingProgram program)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromRoundProgramObject(program));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Adds a gateway by posting the serialized SFJGateway to the same gateways path that
        /// GetWaterFertilizerGatewaysAsync reads.
        /// </summary>
        public async Task<Result> AddWaterFertilizerGatewayAsync(int deviceId, SFJGateway gateway)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromSFJGatewayObject(gateway));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/gateways", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Posts one SFJDeviceInput to the device's devices path.
        /// </summary>
        public async Task<Result> PostWaterFertilizerGatewayDeviceAsync(int deviceId, SFJDeviceInput device)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromSFJGatewayDeviceObject(device));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 2 gives api/mqtt/v1/water-fertilizers/2/devices.
                var res = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/devices", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Updates valve points with PUT. Unlike the other device calls, its path is
        /// api/mqtt/v1/valve-points/{deviceId}, outside the water-fertilizers prefix.
        /// </summary>
        public async Task<Result> PutWaterFertilizerValvePointsAsync(int deviceId, SFJValvePointInput input)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromSFJValvePointObject(input));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 9 gives api/mqtt/v1/valve-points/9.
                var res = await m_nomalClient.PutAsync($"api/mqtt/v1/valve-points/{deviceId}", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Updates one existing group of a rounding program. The group id in the path comes from
        /// roundGroup.Id, so the object itself must carry the id of the group to replace.
        /// </summary>
        public async Task<Result> PutSFJRoundProgramGroupsAsync(int deviceId, string pId, SFJRoundingGroup roundGroup)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromRoundGroupObject(roundGroup));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // roundGroup.Id is read after serialization, so a null roundGroup fails by this
                // line at the latest, and the catch turns that into -10. For example, deviceId 7,
                // pId "p1" and Id 3 give
                // api/mqtt/v1/water-fertilizers/7/rounding-programs/p1/groups/3.
                var res = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}/groups/{roundGroup.Id}", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Builds the same Formula as PostFormulaDataAsync but sends it with PUT to formulas/{fId}.
        /// </summary>
        public async Task<Result> PutFormulaDataAsync(int deviceId, string fId, string name, double ecValue, double phValue, int time, int bucket)
        {
            try
            {
                // fId is not put on the object; it travels only in the path. The body holds the
                // name, the two values, StirTime and Bucket.
                var formula = new Formula
                {
                    Name = name,
                    EcValue = ecValue,
                    PhValue = phValue,
                    StirTime = time,
                    Bucket = bucket
                };
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromFormulaObject(formula));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 1 and fId "f2" give
                // api/mqtt/v1/water-fertilizers/1/formulas/f2.
                var res = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/formulas/{fId}", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Replaces rounding program pId with the serialized program. The program to update is
        /// named by pId in the path; this method reads no id from program.
        /// </summary>
        public async Task<Result> PutRoundProgramDataAsync(int deviceId, string pId, RoundingProgram program)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromRoundProgramObject(program));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 7 and pId "p1" give
                // api/mqtt/v1/water-fertilizers/7/rounding-programs/p1.
                var res = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Same as the rounding-program update for common programs: the serialized SFJCommonProgram
        /// is sent with PUT to common-programs/{pId}.
        /// </summary>
        public async Task<Result> PutCommonProgramDataAsync(int deviceId, string pId, SFJCommonProgram program)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromCommonProgramObject(program));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var res = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/common-programs/{pId}", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Updates land landId. Unlike PutSFJRoundProgramGroupsAsync, the id comes from a separate
        /// parameter rather than from the object being sent.
        /// </summary>
        public async Task<Result> PutWaterFertilizerLandAsync(int deviceId, string landId, SFJLand land)
        {
            try
            {
                var postValue = new StringContent(m_descriablize.SerializeObjectStringFromSFJLandObject(land));
                postValue.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example, deviceId 6 and landId "L1" give
                // api/mqtt/v1/water-fertilizers/6/lands/L1.
                var res = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/lands/{landId}", postValue);
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var content = await res.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (res.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 for this update also gives Status 1 with the invalid-parameter
                    // message.
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {

            }
            // Like every method here, the final fallback returns -10 for any exception and for any
            // status that the branches above do not handle.
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

    }
}
