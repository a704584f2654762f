/*
 * Part of the API client that sends write and delete requests for a water-fertilizer device's
 * triggers, WFM config, formulas, lands, gateways, common programs and rounding programs, and that
 * checks for app updates. Each device method puts a Bearer header built from m_token into
 * m_nomalClient's default headers, then sends to a route relative to that client's base address.
 * It maps the outcome to a Result: the body is parsed by m_descriablize on 200, 401 gives Status
 * -2, 400 gives Status 1, and any other code or exception gives Status -10 with a network-error
 * message. The update check picks a version source by platform and compares it with the installed
 * version.
 */
using IOTPlatform;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using Plugin.Media.Abstractions;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {

        /// <summary>
        /// Serializes the trigger to JSON and PUTs it to
        /// api/mqtt/v1/water-fertilizers/{deviceId}/triggers/{tId}. For example, deviceId 5 and tId
        /// "t1" give .../water-fertilizers/5/triggers/t1. Serialization runs inside the try, so a
        /// failure there also ends as Status -10.
        /// </summary>
        public async Task<Result> PutWaterFertilizerTriggerAsync(int deviceId, string tId, SFJTrigger trigger)
        {
            try
            {
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromSFJTriggerObject(trigger));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Writes the current token into the client's default headers before each call.
                // This picks up a token replaced since login, and every later request through
                // m_nomalClient carries the header as well.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.PutAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/triggers/{1}", deviceId, tId), content);
                // Only 200 reaches the deserializer. Another 2xx code such as 204 falls through to
                // the network-error result like any unmapped code.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Status -2 with a "login timed out, please log in again" message, returned
                    // when the server rejects the token with 401.
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Status 1 with an "invalid parameter" message for a 400 reply.
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            // Reached after an exception or any status other than 200, 401 and 400. A relative
            // route with no base address set on the client also throws and ends here.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Same flow as the trigger PUT, but a WfmConfig is serialized by its own serializer method
        /// and sent to .../{deviceId}/wfm-config, which has no sub-id.
        /// </summary>
        public async Task<Result> PutWaterFertilizerWFMConfigDataAsync(int deviceId, WfmConfig config)
        {
            try
            {
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromSFJWfmConfigObject(config));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.PutAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/wfm-config", deviceId), content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// DELETE of one group inside a rounding program. For example, deviceId 3, pId "p2" and
        /// groupId 7 give .../rounding-programs/p2/groups/7. The long groupId is formatted as plain
        /// digits.
        /// </summary>
        public async Task<Result> DeleteSFJRoundProgramGroupsAsync(int deviceId, string pId, long groupId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/rounding-programs/{1}/groups/{2}", deviceId, pId, groupId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Sends the same request as DeleteWaterFertilizerFormulaAsync, to .../formulas/{fId}.
        /// </summary>
        public async Task<Result> DeleteFormulaDataAsync(int deviceId, string fId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/formulas/{1}", deviceId, fId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Sends the same request as DeleteWaterFertilizerRoundingProgramAsync, to
        /// .../rounding-programs/{pId}.
        /// </summary>
        public async Task<Result> DeleteRoundProgramDataAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/rounding-programs/{1}", deviceId, pId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// DELETE counterpart of the trigger PUT, on the same triggers/{tId} route.
        /// </summary>
        public async Task<Result> DeleteSFJTriggerAsync(int deviceId, string tId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/triggers/{1}", deviceId, tId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Deletes one land entry. landId is inserted into the path as is, without URL escaping, as
        /// are the other string ids.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerLandAsync(int deviceId, string landId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/lands/{1}", deviceId, landId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Same request as DeleteFormulaDataAsync.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerFormulaAsync(int deviceId, string fid)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/formulas/{1}", deviceId, fid));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Deletes a gateway under gateways/{gId}. A 200 body is parsed with the same modify-result
        /// parser as the other writes.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerGatewayAsync(int deviceId, string gId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/gateways/{1}", deviceId, gId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Common programs live under their own common-programs route, separate from rounding
        /// programs.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerCommonProgramAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/common-programs/{1}", deviceId, pId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Same request as DeleteRoundProgramDataAsync.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerRoundingProgramAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync(string.Format("api/mqtt/v1/water-fertilizers/{0}/rounding-programs/{1}", deviceId, pId));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        // 检查应用是否需要更新
        public async Task<bool> CheckAppUpdateAsync()
        {
            // Stays empty unless a source supplies a version. An empty value makes the method
            // return false without comparing anything.
            string serVersion = string.Empty;
            try
            {
                // iOS reads the version from the iTunes lookup and Android from the app-updates
                // service. Any other platform leaves serVersion empty, which ends in false.
                if (Device.RuntimePlatform == "iOS")
                {
                    VersionModel result = await GetIOSVersion();
                    if (result.Status == 0 && result != null)
                        serVersion = result.Version;
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    var result = await GetAndroidVersion();
                    // Status 0 counts as success. A null Result still leaves serVersion empty.
                    if (result.Status == 0)
                    {
                        var info = result.Result;
                        if (info != null)
                            serVersion = info.Version;
                    }
                }
            }
            catch { return false; }

            // An exception while fetching also returns false, so an unreachable source reads the
            // same as "no update".
            if (string.IsNullOrEmpty(serVersion))
                return false;

            // The installed version comes from the platform's IAppInfos service. The answer is
            // whatever BitUtils.CompareVersion reports for the server version against it.
            var appinfos = DependencyService.Get<IAppInfos>();
            string cVersion = appinfos.AppVersion;
            return BitUtils.CompareVersion(serVersion, cVersion);
        }

        /// <summary>
        /// 获取app升级对象
        /// </summary>
        private async Task<VersionModel> GetIOSVersion()
        {
            var appid = "YOUR_APP_STORE_ID";
            try
            {
                m_nomalClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Queries the iTunes lookup endpoint for appid and parses the reply into a
                // VersionModel. A non-200 reply or an exception returns a freshly constructed
                // VersionModel instead.
                HttpResponseMessage response = await m_versionClient.GetAsync("https://itunes.apple.com/cn/lookup?id=" + appid);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeVersionFromJson(msg);
                }
            }
            catch
            {

            }
            return new VersionModel();
        }

        public async Task<EntityResult<AppVersion>> GetAndroidVersion()
        {
            try
            {
                // Appends the package id from IAppInfos to the app-updates base address, after
                // that base has passed through ComConstants.ServerUrl.
                HttpResponseMessage response = await m_versionClient.GetAsync(IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:7003/api/v1/app-updates/") + DependencyService.Get<IAppInfos>().AppPackageID);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return  m_descriablize.DescriablizeEntityAppVersionJson(msg);
                }
            }
            catch
            {

            }
            // The failure shape matches the device methods: Status -10 with the network-error
            // message.
            return new EntityResult<AppVersion>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// POSTs with no body and parses a 200 reply as an ImageFileModel. A 401 gives status -2
        /// with an empty message, and any other outcome gives code -10 with the network-error
        /// message.
        /// </summary>
        public async Task<ImageFileModel> PostDownloadAPKFile(MediaFile pickFile)
        {
            try
            {
                HttpResponseMessage response = await m_nomalClient.PostAsync("http://203.0.113.10:7004/AppUpdate/PostDownload", null);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeFileImageFromJson(msg);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ImageFileModel()
                    {
                        status = -2,
                        message = ""
                    };
                }
            }
            catch { }
            return new ImageFileModel()
            {
                code = -10,
                message = "网络异常"
            };
        }
    }
}
