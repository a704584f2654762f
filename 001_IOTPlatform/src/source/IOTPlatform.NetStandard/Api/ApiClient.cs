/*
 * Wraps the server's REST API in one shared client object that every page reaches through
 * GetInstance. LoginAsync stores a bearer token and an access level read from the token. Each data
 * method then attaches that token to the shared HttpClient, sends one request and turns the reply
 * into a result object. Failures come back as a Status code rather than an exception: -2 for an
 * expired login, 1 for bad parameters and -10 for any other failure. Url must be assigned before
 * the first request because it creates the HttpClient. GetUserAsync must succeed before the
 * methods that put the user id into their paths.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;

using Iiot.Api.Models;

using IOTPlatform.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Xamarin.Forms;
using IOTPlatform.Pages;
using System.Net;
using System.Threading.Tasks;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {

        /// <summary>
        /// Current user's id. It stays 0 until GetUserAsync succeeds, so GetUserInfoAsync and
        /// GetTriggerAsync send uid 0 if they run before it.
        /// </summary>
        private int m_uid = 0;
        public int Uid { get { return m_uid; } }


        /// <summary>
        /// Client for every call to the platform's own API. It stays null until Url is first
        /// assigned, and all requests share its DefaultRequestHeaders.
        /// </summary>
        private HttpClient m_nomalClient;
        public string Url
        {
            get { return m_url; }
            set
            {
                // A new client is built only when the address changes, so assigning the same
                // address again keeps the existing client and its Authorization header. Relative
                // paths such as "api/v1/devices" resolve against BaseAddress by standard Uri
                // rules: if the base ends in "/" the path is appended, otherwise the base's last
                // segment is replaced.
                if (m_url != value)
                {
                    m_url = value;
                    m_nomalClient = new HttpClient
                    {
                        BaseAddress = new Uri(value)
                    };
                }
            }
        }
        /// <summary>
        /// Used only by GetGaodeMapLocationAsync. The request goes to an absolute URL and carries
        /// no bearer token.
        /// </summary>
        private HttpClient mthreePartClient;
      

        /// <summary>
        /// Bearer token from the last successful LoginAsync. It is empty before login, and the data
        /// methods still send it in that state.
        /// </summary>
        private string m_token = string.Empty;
        public int Level
        {
            get { return m_level; }
        }
        /// <summary>
        /// Default of 100 is kept whenever the token carries no integer "Level" claim, and a later
        /// login without such a claim leaves the previous value in place.
        /// </summary>
        private int m_level = 100;

        private LoginPage m_loginPage;

        private readonly string m_UsetImagePath = IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:5006/images/user/icon/");
        public string UserImagePath
        {
            get { return m_UsetImagePath; }
        }

        private readonly string m_ysUrl = IOTPlatform.Common.ComConstants.ServerUrl("https://open.ys7.com/api/lapp/");

        private string m_url = string.Empty;


        public string Token
        {
            get { return m_token; }
        }

        /// <summary>
        /// Plain string concatenation, so the result depends on Url ending in a slash. A base
        /// ending in "/" gives ".../real"; a base without one gets "real" glued onto its last
        /// segment.
        /// </summary>
        public string GetMessageSendPath
        {
            get { return Url + "real"; }
        }

        /// <summary>
        /// Handler whose certificate callback accepts a server certificate only when the platform
        /// reports no SSL policy errors.
        /// </summary>
        private readonly HttpClientHandler m_iosHandler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation
        };

        private HttpClient m_versionClient = new HttpClient();
        /// <summary>
        /// Private so that s_instance is the only instance; its field initializers run once, when
        /// the class is first used.
        /// </summary>
        private ApiClient()
        {
        }

        /// <summary>
        /// Resolved once while the singleton is being built, so the implementation must already be
        /// registered with DependencyService when ApiClient is first touched. Every JSON conversion
        /// in this class goes through it.
        /// </summary>
        private readonly IDescriablize m_descriablize = DependencyService.Get<IDescriablize>();

        private static readonly ApiClient s_instance = new ApiClient();

        public static ApiClient GetInstance()
        {
            return s_instance;
        }

        /// <summary>
        /// Only stores the page reference; the request methods here do not read it.
        /// </summary>
        public void SetLoginPage(LoginPage loginPage)
        {
            m_loginPage = loginPage;
        }
        /// <summary>
        /// Sends the credentials as multipart form fields in the password grant style and returns
        /// true only on HTTP 200. Unlike the other methods it has no try/catch, so network errors,
        /// a null client (Url never set) or a malformed token propagate to the caller.
        /// </summary>
        public async Task<bool> LoginAsync(string account, string password)
        {
            MultipartFormDataContent content = new MultipartFormDataContent
            {
                {new StringContent(account),"username"},
                {new StringContent(password),"password"},
                {new StringContent("password"),"grant_type"}

            };
            // Client credentials are added only on iOS and Android; on any other platform the form
            // carries just username, password and grant_type.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                content.Add(new StringContent("ios"), "client_id");
                content.Add(new StringContent("YOUR_IOS_CLIENT_SECRET"), "client_secret");
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                content.Add(new StringContent("android"), "client_id");
                content.Add(new StringContent("YOUR_ANDROID_CLIENT_SECRET"), "client_secret");
            }

            var response = await m_nomalClient.PostAsync("api/user/login", content);

            // Any status other than 200, such as 400 or 401, returns false and leaves the previous
            // token and level unchanged.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var tokenStr = await response.Content.ReadAsStringAsync();
                var tk = m_descriablize.DescriablizeTokenFromJson(tokenStr);
                m_token = tk.Access_token;
                // The token is only decoded here, not validated: ReadJwtToken parses the payload
                // without checking its signature or expiry.
                JwtSecurityToken jwtToken = new JwtSecurityTokenHandler().ReadJwtToken(m_token);
                foreach (var item in jwtToken.Payload.Claims)
                {
                    // The first "Level" claim that parses as an integer wins. For example, claims
                    // "abc" then "3" leave m_level at 3, because the loop skips "abc" and stops
                    // after 3. If none parses, m_level keeps its old value.
                    if (item.Type == "Level")
                    {
                        if (int.TryParse(item.Value, out int value))
                        {
                            m_level = value;
                            break;
                        }
                    }
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Reference pattern for all the request methods below. A 200 reply is handed to the
        /// deserializer. 401 maps to Status -2 and 400 maps to Status 1, each with a message. Every
        /// other status (for example 500), and any exception, falls through to Status -10 with the
        /// network-error message.
        /// </summary>
        public async Task<ArrayResult<DeviceBrif>> GetDevicesStatusAsync(string where)
        {
            try
            {
                // The header is reassigned on every call, and because DefaultRequestHeaders
                // belongs to the shared client, the token set here also goes out with any other
                // request on that client.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The filter string is concatenated into the query as given, with no escaping, so
                // callers must pass an already URL-safe value.
                var response = await m_nomalClient.GetAsync("api/v1/devices?where=" + where);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceBrif> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DeviceBrif> { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            return new ArrayResult<DeviceBrif> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Sends the group id both as a path segment and as a query parameter. Only 401 gets its
        /// own code (-2, with no message); 400 and other errors end up as -10.
        /// </summary>
        public async Task<ArrayResult<DeviceBrif>> GetDevicesGroupStatusAsync(int group)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/device-type-groups/{group}/devices?group={group}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceBrif> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<DeviceBrif> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Paged listing of one device's children. pageIndex, pageSize and where go into the query
        /// string as given, and the result is a PageResult rather than an ArrayResult.
        /// </summary>
        public async Task<PageResult<Models.Device>> GetDeviceChildrenAsync(int id, int pageIndex, int pageSize, string where)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/children/page?pageIndex={pageIndex}&pageSize={pageSize}&where={where}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizePageDeviceChildrenFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new PageResult<Models.Device> { Status = -2 };
                }
            }
            catch
            {

            }
            return new PageResult<Models.Device> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Same endpoint as GetDevicesGroupStatusAsync but without the duplicated group query
        /// parameter, and decoded by the same deserializer.
        /// </summary>
        public async Task<ArrayResult<Api.Models.DeviceBrif>> GetDevicesCategoriesAsync(int group)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/device-type-groups/{group}/devices");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceBrif> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<DeviceBrif> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Narrows the group listing to one parent device by putting both ids into the path.
        /// </summary>
        public async Task<ArrayResult<DeviceBrif>> GetDevicesTypeCategoriesAsync(int id, int group)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/device-type-groups/{group}/devices");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceBrif> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<DeviceBrif> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Returns a single EntityResult for the device-group tree; there is no id parameter, so
        /// the server decides which groups belong to the token's user.
        /// </summary>
        public async Task<EntityResult<DeviceGroup>> GetDeviceGroupAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/device-groups");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityDeviceGroupFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<DeviceGroup> { Status = -2 };
                }
            }
            catch
            {

            }
            return new EntityResult<DeviceGroup> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the devices in one device group, decoded into full Device models rather than
        /// DeviceBrif summaries.
        /// </summary>
        public async Task<ArrayResult<Models.Device>> GetDeviceGroupDevicesAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/device-groups/{id}/devices");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDeviceTypesFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Models.Device> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<Models.Device> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Builds its path from m_uid, so it depends on an earlier successful GetUserAsync;
        /// otherwise it requests user 0.
        /// </summary>
        public async Task<EntityResult<User>> GetUserInfoAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/users/{m_uid}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityUserFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<User> { Status = -2 };
                }
            }
            catch
            {

            }
            return new EntityResult<User> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Uses the generic DeserializeObject instead of a dedicated method, so the reply is read
        /// directly as an EntityResult of CompanySchema.
        /// </summary>
        public async Task<EntityResult<CompanySchema>> GetUserCompanyAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/user/company");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();

                    return m_descriablize.DeserializeObject<EntityResult<CompanySchema>>(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<CompanySchema> { Status = -2 };
                }
            }
            catch
            {
            }
            return new EntityResult<CompanySchema> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Weather for the user's project; the token alone identifies which project.
        /// </summary>
        public async Task<EntityResult<GroupWeather>> GetUserWeatherAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/user/project/weather");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizePostionFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<GroupWeather> { Status = -2 };
                }
            }
            catch
            {
            }
            return new EntityResult<GroupWeather> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Fetches the rounding plans of one gateway, identified by the id in the path.
        /// </summary>
        public async Task<ArrayResult<RoundingTS>> GetRoundPlansById(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/devices/tz-gateways/{id}/roundings");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();

                    return m_descriablize.DescriablizeArrayRoundFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<RoundingTS> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<RoundingTS> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Loads the logged-in user and, only when the decoded Status is 0, copies nickname, avatar
        /// path and signature into CommonCache and records the user id. This makes it the call that
        /// enables the uid-based methods.
        /// </summary>
        public async Task<EntityResult<User>> GetUserAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync("api/v1/user");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();

                    var ret = m_descriablize.DescriablizeEntityUserFromJson(str);
                    if (ret.Status == 0)
                    {
                        CommonCache.GetInstance().NickName = ret.Result.NickName;
                        CommonCache.GetInstance().HeadPath = ret.Result.HeadPath;
                        CommonCache.GetInstance().Sign = ret.Result.Sign;
                        // This is the only place m_uid is assigned; GetUserInfoAsync and
                        // GetTriggerAsync read it.
                        m_uid = ret.Result.Id;
                        return ret;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<User> { Status = -2 };
                }
            }
            catch
            {

            }
            return new EntityResult<User> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists all device type groups visible to the token; 401 gives -2 and every other failure
        /// gives -10.
        /// </summary>
        public async Task<ArrayResult<DeviceTypeGroup>> GetDeviceTypeGroups()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync("api/v1/device-type-groups");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDeviceTypeGroupsFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceTypeGroup> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<DeviceTypeGroup> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Lists the point definitions of a device type, not the points of one device (see
        /// GetDevicePointsAsync).
        /// </summary>
        public async Task<ArrayResult<DevicePoint>> GetDevicePoints(int typeId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/device-types/{ typeId }/device-points");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDevicePointsGroupsFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DevicePoint> { Status = -2 };
                }
            }
            catch
            {
            }
            return new ArrayResult<DevicePoint> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// With sslErrors None the certificate is accepted; any flag, such as a name mismatch or an
        /// untrusted chain, rejects the connection.
        /// </summary>
        private static bool ServerCertificateCustomValidation(HttpRequestMessage message, X509Certificate2 certificate2,
           X509Chain chain, SslPolicyErrors sslErrors)
        {
            return sslErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Reverse geocoding: the query puts longitude before latitude and asks for a 1000 m
        /// radius. It sends no bearer token and never reports a Status; any non-200 reply or
        /// exception yields a default-constructed result, which callers have to recognise as empty.
        /// </summary>
        public async Task<GaodeMapLocationResult<RegeocodeModel>> GetGaodeMapLocationAsync(double lat, double lng)
        {
            try
            {
                var response = await mthreePartClient.GetAsync(IOTPlatform.Common.ComConstants.ServerUrl($"https://restapi.amap.com/v3/geocode/regeo?key=YOUR_AMAP_KEY&location={lng},{lat}&output=JSON&radius=1000"));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeGaoDeMapLocalModelFromJson(str);
                }
            }
            catch
            {

            }
            return new GaodeMapLocationResult<RegeocodeModel>();
        }
       
        /// <summary>
        /// Lists the live points of one device, decoded into IotPoint items.
        /// </summary>
        public async Task<ArrayResult<IotPoint>> GetDevicePointsAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayPointFromJson(str);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotPoint> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<IotPoint> { Status = -10, Msg = "网络异常" };
        }
      
        /// <summary>
        /// POSTs a JSON body holding the point ids and the time range, then reads the matching rows
        /// back. Status mapping matches GetDevicesStatusAsync, with 400 reported as Status 1.
        /// </summary>
        public async Task<ArrayResult<PointData6>> GetPointData6Async(string startTime, string endTime, int[] ids)
        {
            try
            {
                // The start and end times are passed through as strings, so their format is
                // whatever the caller supplies and the server accepts.
                string str = m_descriablize.SerializeObjectStringFromQueryPointsParamsObject(new QueryPointsParams { Ids = ids, StartTime = startTime, EndTime = endTime });

                StringContent str_content = new StringContent(str);

                // StringContent defaults to a text/plain content type; replacing it with
                // application/json lets the server read the body as JSON.
                str_content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.PostAsync($"api/v1/points/sensor-data6", str_content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str_ret = await response.Content.ReadAsStringAsync();

                    return m_descriablize.DescriablizeArrayPoint6ResultFromJson(str_ret);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<PointData6> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<PointData6> { Status = 1, Msg = "参数无效" };
                }

            }
            catch
            {
            }
            return new ArrayResult<PointData6> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Same JSON body as GetPointData6Async but a different endpoint. The reply holds one
        /// PointValue array per requested id, and only 401 gets its own code.
        /// </summary>
        public async Task<ArrayResult<PointValue[]>> GetJsonPointHistAsync(string startTime, string endTime, int[] ids)
        {
            try
            {
                string str = m_descriablize.SerializeObjectStringFromQueryPointsParamsObject(new QueryPointsParams { Ids = ids, StartTime = startTime, EndTime = endTime });
                StringContent str_content = new StringContent(str);

                str_content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.PostAsync($"api/v1/points", str_content);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str_ret = await response.Content.ReadAsStringAsync();

                    return m_descriablize.DescriablizeArrayPointValuesResultFromJson(str_ret);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<PointValue[]> { Status = -2 };
                }
            }
            catch
            {
            }
            return new ArrayResult<PointValue[]> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Paged history for a single point, filtered by time range. All four query values are
        /// inserted without escaping, so times containing spaces or colons must already be encoded.
        /// </summary>
        public async Task<PageResult<PointValue>> GetPointHistAsync(int id, string startTime, string endTime, int pageIndex, int pageSize)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync($"api/v1/points/{id}/data?startTime={startTime}&endTime={endTime}&pageIndex={pageIndex}&pageSize={pageSize}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str_ret = await response.Content.ReadAsStringAsync();

                    return m_descriablize.DescriablizePagePointValueFromJson(str_ret);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new PageResult<PointValue> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new PageResult<PointValue> { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new PageResult<PointValue> { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Paged connection status records for one device. Page and time parameters are built into
        /// the query the same way as in GetPointHistAsync.
        /// </summary>
        public async Task<PageResult<DevLinkRecord>> GetDevLinkRecordAsync(int id, string startTime, string endTime, int pageIndex, int pageSize)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                var response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/status-records/page?pageIndex={ pageIndex }&pageSize={ pageSize }&startTime={ startTime }&endTime={endTime}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str_ret = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizePageDevLinkRecordValueFromJson(str_ret);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new PageResult<DevLinkRecord> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new PageResult<DevLinkRecord> { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new PageResult<DevLinkRecord> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Lists the device types, decoded as groups of types by a deserializer whose name mentions
        /// page results, although the return value is an ArrayResult.
        /// </summary>
        public async Task<ArrayResult<GroupsDeviceType>> GetDeviceTypeAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync("api/v1/device-types");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    var retg = m_descriablize.DescriablizePageResultDeviceTypeGroupsFromJson(str);
                    return retg;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<GroupsDeviceType> { Status = -2 };
                }
            }
            catch
            {

            }
            return new ArrayResult<GroupsDeviceType> { Status = -10, Msg = "网络异常" };
        }

       
        /// <summary>
        /// Paged triggers filtered by the stored user id, so it also depends on GetUserAsync having
        /// set m_uid; 401 gives -2, 400 gives 1 and anything else gives -10.
        /// </summary>
        public async Task<PageResult<Models.Trigger>> GetTriggerAsync(int pageIndex, int pageSize, string where)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The query keys here are lowercase ("pageindex", "pagesize"), unlike the
                // camel-case keys used by the other paged calls.
                var response = await m_nomalClient.GetAsync($"api/v1/triggers/page?uid={m_uid}&pageindex={pageIndex}&pagesize={pageSize}&where={where}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    var rets = m_descriablize.DescriablizePageTriggersFromJson(str);
                    return rets;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new PageResult<Models.Trigger> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new PageResult<Models.Trigger> { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {

            }
            return new PageResult<Models.Trigger> { Status = -10, Msg = "网络异常" };
        }
    }
}
