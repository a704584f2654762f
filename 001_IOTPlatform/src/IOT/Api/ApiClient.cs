/*
 * Wraps the server's REST endpoints for triggers, alarms, messages, devices, gateways and the user
 * profile as async methods of the partial ApiClient class. Each method puts the bearer token from
 * m_token on the shared m_nomalClient, then sends a GET, POST, PUT or DELETE with path, query or
 * multipart form values. On a 200 reply it passes the body text to the matching m_descriablize
 * method, which builds the returned result object. A 401 maps to Status -2, a 400 (where handled)
 * to Status 1, and any other status or any exception to Status -10. Callers therefore never get an
 * exception from these methods and must branch on Status, and each call uses whatever token
 * m_token holds when it runs.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using IOTPlatform.Services;
using System.Net.Http.Headers;
using IOTPlatform.Api.Models;

using Iiot.Api.Models;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {
        /// <summary>
        /// Posts a new trigger to api/v1/triggers as multipart form data. The fourteen arguments
        /// become fourteen form fields, and the reply is parsed into a ResultTypr rather than the
        /// plain Result used by the modify methods.
        /// </summary>
        public async Task<ResultTypr> AddTriggerAsync(string name, int deviceId, int pointId, int cdtn,
            string param1, string param2, bool store, int almModel, bool enable, string almctt, string rsmctt, bool link, int linkPointId, string linkValue)
        {
            // Setting the header, building the content, sending, reading and parsing all sit
            // inside this try. A failure at any of these steps therefore ends at the network-error
            // result at the bottom instead of propagating to the caller.
            try
            {
                // Null or empty values are replaced with "0" so the param1 and param2 fields are
                // never empty. For example, param1 = "" and param2 = "35" go out as "0" and "35".
                if (string.IsNullOrEmpty(param1))
                {
                    param1 = "0";
                }
                if (string.IsNullOrEmpty(param2))
                {
                    param2 = "0";
                }
                // The token is written to DefaultRequestHeaders of the shared client, not to a
                // single request message. The value read from m_token now stays on the client for
                // every later request until the next method overwrites it.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // bool.ToString() yields "True" or "False", and lowering it gives "true" or
                // "false" for the form. The same conversion is done inline for store and link.
                var strEnable = enable.ToString().ToLower();
                // Some field names differ from the parameter names: almModel goes out as
                // "almMode", enable as "enabled", and almctt and rsmctt as "almCtt" and "rsmCtt".
                // A null in name, almctt, rsmctt or linkValue makes the StringContent constructor
                // throw before anything is sent, which ends in the -10 result.
                var content = new MultipartFormDataContent
                {
                    { new StringContent(name), "name" },
                    { new StringContent(deviceId.ToString()), "deviceId" },
                    { new StringContent(pointId.ToString()), "pointId" },
                    { new StringContent(cdtn.ToString()), "cdtn" },
                    { new StringContent(param1), "param1" },
                    { new StringContent(param2), "param2" },
                    { new StringContent(store.ToString().ToLower()), "store" },
                    { new StringContent(almModel.ToString()), "almMode" },
                    { new StringContent(strEnable), "enabled" },
                    { new StringContent(almctt), "almCtt" },
                    { new StringContent(rsmctt), "rsmCtt" },
                    { new StringContent(link.ToString().ToLower()), "link" },
                    { new StringContent(linkPointId.ToString()), "linkPointId" },
                    { new StringContent(linkValue), "linkValue" },
                };

                // The relative path is resolved against the client's BaseAddress, so the host
                // comes from how m_nomalClient was configured.
                var response = await m_nomalClient.PostAsync("api/v1/triggers", content);

                // Only exactly 200 is parsed. Any other 2xx status falls through the branches
                // below and returns -10, the same as a transport failure.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    // The Status and Msg in the returned object are whatever the server's JSON
                    // carries. If the parse throws, the catch turns it into -10.
                    return m_descriablize.DeserializeResultTyprFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 becomes Status -2 with a login-timeout message, so callers can tell an
                    // expired token apart from other failures. The response body is not read here.
                    return new ResultTypr { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 becomes Status 1 with an invalid-parameter message. Any detail the
                    // server put in the body is dropped.
                    return new ResultTypr { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            // Reached on any exception and on every status not matched above, such as 404 or 500.
            // Status -10 therefore covers both transport errors and unexpected server replies.
            return new ResultTypr { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Deletes one trigger with no request body; for example, id 7 requests DELETE
        /// api/v1/triggers/7. The reply is parsed by the same routine as the modify calls into a
        /// plain Result.
        /// </summary>
        public async Task<Result> DelTriggerAsync(int id)
        {
            try
            {
                // The header must be set before DeleteAsync, because the default headers are
                // copied onto the request when it is sent.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.DeleteAsync($"api/v1/triggers/{id}");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

/// <summary>
/// Fetches one page of historical alarms filtered by a start and end value and a search key,
/// returning a PageResult&lt;HistAlarm&gt; that uses the same -2, 1 and -10 fallbacks.
/// </summary>
public async Task<PageResult<HistAlarm>> GetAlarmHistAsync(int pageIndex, int pageSize, string start, string end, string key)
{
    try
    {
        m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

        // start, end and key are interpolated as-is, without the URL escaping that
        // ModifyDeviceNameAsync applies to its name. For example, pageIndex 2 and pageSize 20 give
        // ...?pageIndex=2&pageSize=20&startDate=<start>&endDate=<end>&key=<key>. A null key
        // becomes an empty value, because interpolation writes null as an empty string.
        var response = await m_nomalClient.GetAsync($"api/v1/alarms/hist/page?pageIndex={pageIndex}&pageSize={pageSize}&startDate={start}&endDate={end}&key={key}");

        if (response.StatusCode == HttpStatusCode.OK)
        {
            var response_content = await response.Content.ReadAsStringAsync();
            // Page metadata and the alarm items are both read from the body by
            // DescriablizePageAlarmFromJson. Nothing is computed from pageIndex or pageSize on
            // this side.
            return m_descriablize.DescriablizePageAlarmFromJson(response_content);
        }
        else if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            return new PageResult<HistAlarm> { Status = -2, Msg = "登录超时，请重新登录" };
        }
        else if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            return new PageResult<HistAlarm> { Status = 1, Msg = "参数无效" };
        }
    }
    catch { }
    // Status -10 here also covers a non-200 reply such as 404, not just a dropped connection.
    return new PageResult<HistAlarm> { Status = -10, Msg = "网络异常" };
}

        /// <summary>
        /// Gets all current alarms in one array result from api/v1/alarms/real/all, with no paging
        /// or filter arguments.
        /// </summary>
        public async Task<ArrayResult<RealAlarm>> GetRealTimeAlarmAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/alarms/real/all");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    // The whole alarm list arrives in one body and is parsed in one step, so a
                    // large list is read fully into memory as a string first.
                    return m_descriablize.DescriablizeRealTimeAlarmFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<RealAlarm> { Status = -2, Msg = $"登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<RealAlarm> { Status = 1, Msg = $"参数无效" };
                }
            }
            catch { }
            return new ArrayResult<RealAlarm> { Status = -10, Msg = $"网络异常" };
        }

        /// <summary>
        /// Reads recent messages from api/v1/messages/recent. Unlike the alarm calls, this method
        /// has no 400 branch, so a bad request ends as -10.
        /// </summary>
        public async Task<ArrayResult<Messagees>> GetMessageesHistAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/messages/recent");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeMessageesHistGroupsFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // On 401 the Status is -2 but Msg is empty. A caller that shows Msg gets no
                    // text for an expired token and has to branch on Status.
                    return new ArrayResult<Messagees> { Status = -2, Msg = $"" };
                }
            }
            catch { }
            return new ArrayResult<Messagees> { Status = -10, Msg = $"网络异常" };
        }

        /// <summary>
        /// Loads a single device by id into EntityResult&lt;Device&gt;. It handles only 200 and
        /// 401; every other outcome is -10.
        /// </summary>
        public async Task<EntityResult<Device>> GetDeviceAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityDeviceFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<Device> { Status = -2, Msg = $"" };
                }
            }
            catch { }
            return new EntityResult<Device> { Status = -10, Msg = $"网络异常" };
        }

        /// <summary>
        /// Takes an id that is placed in the device-types segment and returns the devices listed
        /// under it at api/v1/device-types/{id}/devices, as ArrayResult&lt;Device&gt;.
        /// </summary>
        public async Task<ArrayResult<Device>> GetDeviceTypesAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/device-types/{id}/devices");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDeviceTypesFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Device> { Status = -2, Msg = $"" };
                }
            }
            catch { }
            return new ArrayResult<Device> { Status = -10, Msg = $"网络异常" };
        }

        /// <summary>
        /// Reads the tz-device sub-resource of device id into EntityResult&lt;TzDeviceEx&gt;. Only
        /// 200 and 401 get their own results.
        /// </summary>
        public async Task<EntityResult<TzDeviceEx>> GetTZDeviceAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/tz-device");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeTZDeviceFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<TzDeviceEx> { Status = -2, Msg = $"" };
                }
            }
            catch { }
            return new EntityResult<TzDeviceEx> { Status = -10, Msg = $"网络异常" };
        }

        /// <summary>
        /// Reads the tz-gateway sub-resource of device id. ModifyRestartdAsync sends its restart
        /// request to the tz-gateway-restart path on the same device.
        /// </summary>
        public async Task<EntityResult<TzGatewayEx>> GetDevicegatewayAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/tz-gateway");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDevicegatewayFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<TzGatewayEx> { Status = -2, Msg = $"" };
                }
            }
            catch { }
            return new EntityResult<TzGatewayEx> { Status = -10, Msg = $"网络异常" };
        }

        /// <summary>
        /// Returns one string value for a device's net-card resource, wrapped in
        /// EntityResult&lt;string&gt;. Extracting that value from the JSON is left to
        /// DescriablizeDeviceNetCardFromJson.
        /// </summary>
        public async Task<EntityResult<string>> GetDeviceNetCardAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/devices/{deviceId}/net-card");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDeviceNetCardFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<string> { Status = -2, Msg = $"" };
                }

            }
            catch { }
            return new EntityResult<string> { Status = -10, Msg = $"网络异常" };
        }

        /// <summary>
        /// Posts a scan request to api/v1/devices/scan that carries a parentId, a device group and
        /// a group path. The reply is parsed into an EntityResult&lt;DeviceBrif&gt;.
        /// </summary>
        public async Task<EntityResult<DeviceBrif>> ScanAddDevicesAsync(string comCode, int typeId, string protocol, int parentId, string deviceGroup, string groupPath)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // All six form field names match the parameter names. comCode, protocol,
                // deviceGroup and groupPath must not be null, because a null makes StringContent
                // throw and the call returns -10 without sending anything.
                var content = new MultipartFormDataContent
                {
                    { new StringContent(comCode), "comCode" },
                    { new StringContent(typeId.ToString()), "typeId" },
                    { new StringContent(protocol), "protocol" },
                    { new StringContent(parentId.ToString()), "parentId" },
                    { new StringContent(deviceGroup), "deviceGroup" },
                    { new StringContent(groupPath), "groupPath" }
                };

                var response = await m_nomalClient.PostAsync("api/v1/devices/scan", content);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizePostAddDevicesResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<DeviceBrif> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new EntityResult<DeviceBrif> { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new EntityResult<DeviceBrif> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Changes the password with PUT api/v1/user/password. No user id is passed, only the old
        /// and new password and the bearer token.
        /// </summary>
        public async Task<Result> ModifyUserPasswordAsync(string srcPassword, string dstPassword)
        {
            try
            {
                // Here the form is built before the header is set, the reverse of the other
                // methods. The order has no effect, since the headers are only applied when
                // PutAsync sends the request.
                var content = new MultipartFormDataContent
                {
                    {  new StringContent(srcPassword),"srcPassword"},
                    {  new StringContent(dstPassword),"dstPassword"}
                };

                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // Both passwords travel as plain form fields in the body. Whether they are
                // protected in transit depends on the scheme of the client's BaseAddress.
                var response = await m_nomalClient.PutAsync("api/v1/user/password", content);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Sends a restart request for the tz-gateway of device id. A 401 returns -2 with an empty
        /// message, and a 400 is not handled separately, so it yields -10.
        /// </summary>
        public async Task<Result> ModifyRestartdAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // Passing null content makes this a PUT with no body. The device id in the path is
                // the only input.
                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/tz-gateway-restart", null);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Renames device id and parses the reply into a plain Result with the usual -2, 1 and -10
        /// fallbacks.
        /// </summary>
        public async Task<Result> ModifyDeviceNameAsync(int id, string name)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(name),"name"}
                };

                // The name is sent twice: escaped in the query string and unescaped as the form
                // field. Uri.EscapeDataString turns "Pump 1" into "Pump%201", so spaces or &
                // cannot split the query. A null name has already made StringContent throw at the
                // form step, returning -10.
                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/name" + "?" + "name=" + Uri.EscapeDataString(name), content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }               

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Sets the offline alarm limit of device id. The integer is sent as text, for example 30
        /// as "30".
        /// </summary>
        public async Task<Result> ModifyDeviceOffAlmLmtAsync(int id, int offalmlmt)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // The form field name is spelled "offineLimit" here, which differs from the
                // "offline-limit" path segment. Both are sent exactly as written.
                var content = new MultipartFormDataContent
                {
                    {  new StringContent(offalmlmt.ToString()),"offineLimit"}
                };

                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/offline-limit", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Updates the longitude, latitude and address of device id through PUT
        /// api/v1/devices/{id}/position.
        /// </summary>
        public async Task<Result> ModifyDevicePositionAsync(int id, double lng, double lat, string address)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // double.ToString() formats with the current culture, so 116.5 is "116.5" under
                // en-US but "116,5" under de-DE. Calling address.ToString() on a null address
                // throws, and the catch turns that into -10.
                var content = new MultipartFormDataContent
                {
                    {  new StringContent(lng.ToString()),"lng"},
                    {  new StringContent(lat.ToString()),"lat"},
                    {  new StringContent(address.ToString()),"address"}
                };

                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/position", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }    
                    
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Sets the model text of device id. The argument is named installer but is sent as the
        /// "model" field to api/v1/devices/{id}/model.
        /// </summary>
        public async Task<Result> ModifyDeviceModelAsync(int id, string installer)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(installer),"model"}
                };

                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/model", content);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
  
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Sets the installer of device id. It has the same shape as ModifyDeviceModelAsync, with
        /// the field named "installer".
        /// </summary>
        public async Task<Result> ModifyDeviceInstallerAsync(int id, string installer)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(installer),"installer"}
                };

                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/installer", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// installTime is passed through as text with no parsing or formatting here, so the format
        /// the server receives is exactly what the caller supplies.
        /// </summary>
        public async Task<Result> ModifyDeviceInstallTimeAsync(int id, string installTime)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(installTime),"installTime"}
                };

                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/install-time", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Sends sort as the form field "orderNo" to api/v1/devices/{id}/order-no. Like
        /// ModifyRestartdAsync, it has no 400 branch and returns an empty message on 401.
        /// </summary>
        public async Task<Result> ModifyDeviceSortAsync(int id, int sort)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(sort.ToString()),"orderNo"}
                };

                var response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/order-no", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// This and the following profile setters share one shape: one form field, a PUT to a path
        /// under api/v1/user, the reply parsed by DescriablizeModifyResultFromJson, and the -2, 1
        /// and -10 fallbacks.
        /// </summary>
        public async Task<Result> ModifyUserRealNameAsync(string realName)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(realName),"realName"}
                };

                var response = await m_nomalClient.PutAsync("api/v1/user/real-name", content);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// The parameter is named realName but fills the "nickName" field for
        /// api/v1/user/nick-name.
        /// </summary>
        public async Task<Result> ModifyUserNickNameAsync(string realName)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(realName),"nickName"}
                };

                var response = await m_nomalClient.PutAsync("api/v1/user/nick-name", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// The phone text is sent unchanged, with no format check on this side. If the server
        /// answers such a value with 400, the caller gets Status 1.
        /// </summary>
        public async Task<Result> ModifyUserPhoneAsync(string phone)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(phone),"phone"}
                };

                var response = await m_nomalClient.PutAsync("api/v1/user/phone", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// The email is sent as given. An empty string is still sent as an empty field, but a null
        /// string makes StringContent throw and the call returns -10.
        /// </summary>
        public async Task<Result> ModifyUserEmailAsync(string email)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(email),"email"}
                };

                var response = await m_nomalClient.PutAsync("api/v1/user/email", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// The weixin argument is sent under the form field "wechat" to api/v1/user/wechat.
        /// </summary>
        public async Task<Result> ModifyUserWeChatAsync(string weixin)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(weixin),"wechat"}
                };

                var response = await m_nomalClient.PutAsync("api/v1/user/wechat", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Updates the user's sign text through api/v1/user/sign. Success and failure are reported
        /// only through the returned Status.
        /// </summary>
        public async Task<Result> ModifyUserSignAsync(string sign)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(sign),"sign"}
                };

                var response = await m_nomalClient.PutAsync("api/v1/user/sign", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// The qq value goes out as the "qq" form field. As in every method here, a 200 reply is
        /// parsed, 401 and 400 map to -2 and 1, and anything else returns -10.
        /// </summary>
        public async Task<Result> ModifyUserQQAsync(string qq)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var content = new MultipartFormDataContent
                {
                    {  new StringContent(qq),"qq"}
                };

                var response = await m_nomalClient.PutAsync("api/v1/user/qq", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var response_content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(response_content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }

            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
    }
}
