/*
 * Wraps REST calls for linkage alarms, statistics, device protocols and water-fertilizer
 * equipment, plus three calls to an external telemetry service. Platform calls go through
 * m_nomalClient. Each one puts a Bearer header built from m_token on that shared client, sends a
 * relative request and, on a 200, hands the body to the matching m_descriablize parser. Failures
 * come back as status codes rather than exceptions: -2 for a 401, 1 for a 400 on the three
 * statistic series calls, and -10 with a network-error message for everything else, including
 * thrown exceptions. The telemetry calls use mthreePartClient instead, which in this file is
 * created on demand only in GetChongQingCurrent.
 */
using System;
using System.Threading.Tasks;
using Iiot.Api.Models;
using IOTPlatform.Api.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using IOTPlatform.Model;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {
        /// <summary>
        /// Changes a linkage's alarm mode with a PUT. For example, id 3 and alarmModel 1 send the
        /// form field alarmMode=1 to api/link/v1/linkages/3/alarm-mode. On a 200, the returned
        /// Result is whatever DescriablizeModifyResultFromJson builds from the body, so a 200 alone
        /// does not decide the Status the caller sees.
        /// </summary>
        public async Task<Result> ModifyLinkAlarmAsync(int id, int alarmModel )
        {
            try
            {
                // The token is written into the shared client's default headers before every
                // request. A refreshed m_token therefore takes effect on the next call, and every
                // request from this client carries whichever token was set last.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // Sent as multipart/form-data, not JSON. The server-side field name is alarmMode,
                // even though the parameter is named alarmModel.
                var multipartForm = new MultipartFormDataContent
                {
                    { new StringContent(alarmModel.ToString()), "alarmMode" }
                };

                var response = await m_nomalClient.PutAsync($"api/link/v1/linkages/{id}/alarm-mode", multipartForm);
                // Only 200 counts as a reply worth parsing. Other success codes, such as 204, fall
                // through to the -10 result just like a failure.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is read only after the status check, so the parser never sees an
                    // error page.
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // -2 marks a 401. The message is left empty here, unlike the three statistic
                    // series calls, which fill in a login-timeout text.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch { }
            // Reached after an exception and for any status other than 200 or 401. A -10 therefore
            // does not prove the network failed; a 404 or 500 also lands here.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Deletes one link point by id. For example, pointid 15 targets
        /// api/link/v1/linkages/link-points/15. Result handling is the same as in
        /// ModifyLinkAlarmAsync.
        /// </summary>
        public async Task<Result> DelLinkPointsAsync(int pointid)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // A DELETE carries no body, so the id in the path is the only input sent.
                var response = await m_nomalClient.DeleteAsync($"api/link/v1/linkages/link-points/{pointid}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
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
        /// Deletes a whole linkage. Its route is the parent of the link-points route above, so this
        /// id sits in the linkage position of the path rather than the point position.
        /// </summary>
        public async Task<Result> DelLinkageAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.DeleteAsync($"api/link/v1/linkages/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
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
        /// Reads the current telemetry for one imei from an external service. It uses fixed
        /// credentials in the query string instead of m_token. The reply is parsed into a
        /// CQResult123, whose failure form uses code and msg instead of Status and Msg.
        /// </summary>
        public async Task<CQResult123<PointDataModel>> GetChongQingCurrent(string imei)
        {
            try
            {
                // Creates the third-party client on first use over m_iosHandler. Later calls reuse
                // the same instance, and the two pest-image methods use it without this check.
                if (mthreePartClient == null)
                {
                    mthreePartClient = new System.Net.Http.HttpClient(m_iosHandler);
                }
                string userName = "demo_user";
                string pwd = "<PASSWORD>";
                // An absolute URL, so no base address is involved. The username, password and imei
                // are concatenated into the query as given, so imei must already be a valid query
                // value.
                var requestUrl = "http://open.telemetry.example/open/telemeter/current?username=" + userName + "&password=" + pwd + "&imei=" +imei;
                var response = await mthreePartClient.GetAsync(requestUrl);
                // Only a 200 is parsed. There is no separate 401 branch here, so a rejected login
                // also yields code -10.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityChongQingJson(content);
                }
            }
            catch { }
            return new CQResult123<PointDataModel> { code = -10, msg = "网络异常" };
        }
        /// <summary>
        /// Fetches telemetry for imei between start and end from the same external service. Every
        /// failure path, including 401, 400 and exceptions, returns a default CQResult123 with
        /// nothing set. Callers must inspect its contents, because the failure kinds cannot be told
        /// apart.
        /// </summary>
        public async Task<CQResult123<PestImage1>> GetPestImagesByIdAsync(string imei, string start, string end)
        {
            try
            {
                string userName = "demo_user";
                string pwd = "<PASSWORD>";

                // The absolute URL is passed through ComConstants.ServerUrl before the request.
                // start and end are inserted as given, so they must be in whatever format the
                // service accepts.
                var requestUrl = IOTPlatform.Common.ComConstants.ServerUrl("http://open.telemetry.example/open/getTelemeterInterval?startAt=" + start + "&endAt=" + end + "&imei=" + imei + "&username=" + userName + "&password=" + pwd);
                // mthreePartClient is used as it stands; within this file only GetChongQingCurrent
                // creates it.
                var response = await mthreePartClient.GetAsync(requestUrl);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizePestImage1ResultFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)//认证用户失败
                {
                    return new CQResult123<PestImage1>();
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new CQResult123<PestImage1>();
                }
            }
            catch { }
            return new CQResult123<PestImage1>();
        }
        /// <summary>
        /// Follows the same pattern as GetPestImagesByIdAsync but without a time range, asking the
        /// getTelemeter endpoint about one imei. The reply goes through the same
        /// DescriablizePestImage1ResultFromJson parser, so both calls return the same shape.
        /// </summary>
        public async Task<CQResult123<PestImage1>> GetPestCurrentImageByIdAsync(string imei)
        {
            try
            {
                string userName = "demo_user";
                string pwd = "<PASSWORD>";
                var url1 = "http://open.telemetry.example/open/getTelemeter?username=" + userName + "&password=" + pwd + "&imei=" + imei;
                var response = await mthreePartClient.GetAsync(url1);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizePestImage1ResultFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)//认证用户失败
                {
                    return new CQResult123<PestImage1>();
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new CQResult123<PestImage1>();
                }
            }
            catch { }
            return new CQResult123<PestImage1>();
        }

        /// <summary>
        /// Lists the statistics from api/asts/v1/statistics. On a 200,
        /// DescriablizeStatisticFromJson turns the body into an ArrayResult&lt;Statistics&gt;.
        /// </summary>
        public async Task<ArrayResult<Statistics>> GetStatisticsAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // A relative path, resolved against m_nomalClient's base address. If no base
                // address is set, HttpClient throws and the catch returns -10.
                var response = await m_nomalClient.GetAsync("api/asts/v1/statistics");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeStatisticFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Statistics> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<Statistics> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Creates a statistic by POSTing eleven form fields to the same route that
        /// GetStatisticsAsync reads. Each string argument is wrapped in StringContent, so a null
        /// name, deviceName, pointName, switchName, formula or unit throws before anything is sent
        /// and comes back as -10.
        /// </summary>
        public async Task<Result> PostStatisticsAsync(string name, int deviceId, string deviceName, int pointId, string pointName, int ststype, int switchId, string switchName, string formula, string unit, int status)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // The field names are the server's: ststype goes out as stsType. Integers are sent
                // as their decimal text; for example, deviceId 12 becomes "12".
                var multipartForm = new MultipartFormDataContent
                {
                    { new StringContent(name), "name" },
                    { new StringContent(deviceId.ToString()), "deviceId" },
                    { new StringContent(deviceName), "deviceName" },
                    { new StringContent(pointId.ToString()), "pointId" },
                    { new StringContent(pointName), "pointName" },
                    { new StringContent(ststype.ToString()), "stsType" },
                    { new StringContent(switchId.ToString()), "switchId" },
                    { new StringContent(switchName), "switchName" },
                    { new StringContent(formula), "formula" },
                    { new StringContent(unit), "unit" },
                    { new StringContent(status.ToString()), "status" }
                };

                // The interpolated string has no placeholders, so every statistic is posted to the
                // same fixed route.
                var response = await m_nomalClient.PostAsync($"api/asts/v1/statistics", multipartForm);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(content);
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
        /// Fetches one day's time-value series for a statistic. For example, id "5" and day d
        /// request api/asts/v1/statistics/5/day?day=d. Both values are inserted as given, so day
        /// must already be in the server's format.
        /// </summary>
        public async Task<ArrayResult<TimeValue>> GetStatisticsDay(string id, string day)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Unlike the list calls, this call and the two that follow map a 400 to a separate
                // status.
                var response = await m_nomalClient.GetAsync($"api/asts/v1/statistics/{id}/day?day={day}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeStatisticTimeValueFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The -2 here carries a login-timeout message instead of an empty one, so it
                    // can be shown to the user directly.
                    return new ArrayResult<TimeValue> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Status 1, with an invalid-parameter message, keeps a 400 apart from the -2
                    // login and -10 network results.
                    return new ArrayResult<TimeValue> { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new ArrayResult<TimeValue> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Day-by-day values between startday and endday for one statistic. It uses the same
        /// DayValue parser as GetStatisticsMonth, so both calls return the same shape.
        /// </summary>
        public async Task<ArrayResult<DayValue>> GetStatisticsDateSpan(string id, string startday, string endday)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // startday and endday go into the startDay and endDay query keys unchanged. Their
                // order and format are left to the server to check, and a rejection there comes
                // back as Status 1.
                var response = await m_nomalClient.GetAsync($"api/asts/v1/statistics/{id}/date-span?startDay={startday}&endDay={endday}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeStatisticDayValueFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DayValue> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DayValue> { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new ArrayResult<DayValue> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Day values for one month of one statistic. For example, id "5" and month 3 produce
        /// .../statistics/5/month?year={year}&amp;month=3, with the integers printed as plain
        /// numbers.
        /// </summary>
        public async Task<ArrayResult<DayValue>> GetStatisticsMonth(string id, int year, int month)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/asts/v1/statistics/{id}/month?year={year}&month={month}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeStatisticDayValueFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DayValue> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DayValue> { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new ArrayResult<DayValue> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists protocols from api/v1/protocols, parsed by DescriablizeIotProtocolFromJson. It
        /// follows the plain 200/-2/-10 handling, with no 400 branch.
        /// </summary>
        public async Task<ArrayResult<Protocol>> GetIotDeviceProtocolsAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync("api/v1/protocols");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeIotProtocolFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Protocol> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<Protocol> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Brief data templates for a device type, filtered by protocol. For example, typeId 4 and
        /// protocol "modbus" request api/v1/device-types/4/templets?protocol=modbus. protocol must
        /// be a plain query value, because it is inserted as given.
        /// </summary>
        public async Task<ArrayResult<DataTempletBrif>> GetIotDeviceTypeTempletsAsync(int typeId, string protocol)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/device-types/{typeId}/templets?protocol={protocol}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeIotDataTempateBrifFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DataTempletBrif> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<DataTempletBrif> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// The water-fertilizer calls from here on share the
        /// api/mqtt/v1/water-fertilizers/{deviceId} prefix and the same 200/-2/-10 handling. This
        /// one lists the device types under that device.
        /// </summary>
        public async Task<ArrayResult<DeviceType>> GetWaterFertilizerAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/device-types");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerDeviceTypeFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceType> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<DeviceType> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Narrows the previous call to one type, returning the devices of typeId under deviceId
        /// together with their points. For example, deviceId 8 and typeId 2 give
        /// .../water-fertilizers/8/device-types/2/devices.
        /// </summary>
        public async Task<ArrayResult<DeviceWithPoints>> GetWaterFertilizerDevicePointsAsync(int deviceId, int typeId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/device-types/{typeId}/devices");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerDevicePointsFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceWithPoints> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<DeviceWithPoints> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// A paged list of the devices behind one gateway mac, returned as a PageResult rather than
        /// an ArrayResult. For example, pageIndex 1, pageSize 20 and key "pump" end the path with
        /// devices?pageIndex=1&amp;pageSize=20&amp;key=pump. A null key interpolates as nothing,
        /// leaving key= with no value.
        /// </summary>
        public async Task<PageResult<SFJDeviceBrif>> GetWaterFertilizerGatewayDevicesAsync(int deviceId, string mac, int pageIndex, int pageSize, string key)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/gateways/{mac}/devices?pageIndex={pageIndex}&pageSize={pageSize}&key={key}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerGatewayDeviceBrifFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The failure results here are PageResult objects, so callers read Status and
                    // Msg the same way as for the array calls.
                    return new PageResult<SFJDeviceBrif> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new PageResult<SFJDeviceBrif> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Unlike its neighbours, this call goes through the valves route instead of
        /// water-fertilizers, with deviceId in the same path position. Its parser is
        /// DescriablizeDeviceValvePointsFromJson.
        /// </summary>
        public async Task<ArrayResult<SFJValvePoint>> GetWaterFertilizerDeviceValvePointsAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/valves/{deviceId}/valve-points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDeviceValvePointsFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJValvePoint> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJValvePoint> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the formulas stored under deviceId and parses them with
        /// DescriablizeWaterFertilizerFormulaFromJson.
        /// </summary>
        public async Task<ArrayResult<Formula>> GetWaterFertilizerFormulasAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/formulas");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerFormulaFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Formula> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<Formula> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the control points under deviceId. The item type is SFJDevicePoint, distinct from
        /// the SFJValvePoint returned by the valves call.
        /// </summary>
        public async Task<ArrayResult<SFJDevicePoint>> GetWaterFertilizerControlPointsAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/control-points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerControlPointsFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJDevicePoint> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJDevicePoint> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the rounding programs. This list and the common programs below come from two
        /// separate routes and parsers, and neither call merges them.
        /// </summary>
        public async Task<ArrayResult<RoundingProgram>> GetWaterFertilizerRoundProgramsAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerRoundProgramsFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<RoundingProgram> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<RoundingProgram> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the common programs from their own route and returns them as SFJCommonProgram
        /// items.
        /// </summary>
        public async Task<ArrayResult<SFJCommonProgram>> GetWaterFertilizerCommonProgramsAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/common-programs");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerCommonProgramsFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJCommonProgram> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJCommonProgram> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the lands under deviceId and parses them with
        /// DescriablizeWaterFertilizerLandsFromJson.
        /// </summary>
        public async Task<ArrayResult<SFJLand>> GetWaterFertilizerLandsAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/lands");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerLandsFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJLand> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJLand> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the triggers under deviceId and parses them with
        /// DescriablizeWaterFertilizerTriggersFromJson.
        /// </summary>
        public async Task<ArrayResult<SFJTrigger>> GetWaterFertilizerTriggersAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/triggers");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerTriggersFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJTrigger> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJTrigger> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// startDate and endDate bound the log query and are inserted as given. The two statistic
        /// calls below use the same pair of parameters.
        /// </summary>
        public async Task<ArrayResult<SFJLog>> GetWaterFertilizerLogsAsync(int deviceId, string startDate, string endDate)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/logs?startDate={startDate}&endDate={endDate}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerLogsFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJLog> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJLog> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Valve statistics for deviceId over the startDate to endDate range, parsed into
        /// SFJValveStatistic items.
        /// </summary>
        public async Task<ArrayResult<SFJValveStatistic>> GetWaterFertilizerStatisticValveAsync(int deviceId, string startDate, string endDate)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/valve-statistics?startDate={startDate}&endDate={endDate}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerSFJValveStatisticFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJValveStatistic> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJValveStatistic> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Program statistics over the same kind of range. Only the route segment and the parser
        /// differ from the valve call.
        /// </summary>
        public async Task<ArrayResult<SFJProgramStatistic>> GetWaterFertilizerStatisticProgramAsync(int deviceId, string startDate, string endDate)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/program-statistics?startDate={startDate}&endDate={endDate}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerSFJProgramStatisticFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<SFJProgramStatistic> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new ArrayResult<SFJProgramStatistic> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Fetches one program record by recordid and returns an EntityResult holding a single item
        /// instead of an array. recordid is a string path segment and is inserted as given.
        /// </summary>
        public async Task<EntityResult<SFJProgramRecord>> GetWaterFertilizerProgramRecordsAsync(int deviceId, string recordid)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/program-records/{recordid}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeWaterFertilizerSFJProgramRecordFromJson(content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<SFJProgramRecord> { Status = -2, Msg = "" };
                }
            }
            catch { }
            return new EntityResult<SFJProgramRecord> { Status = -10, Msg = "网络异常" };
        }
    }

}
