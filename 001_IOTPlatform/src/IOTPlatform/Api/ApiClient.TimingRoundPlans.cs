/*
 * Wraps the platform's HTTP endpoints for avatar upload, timing plans, round plans with their
 * groups and points, and the LED device list as async methods on the shared ApiClient. Each method
 * sets the Bearer token from m_token on the shared m_nomalClient, builds a JSON or multipart body,
 * sends one request, and hands an OK body to m_descriablize for parsing. Failures never throw out
 * of the try blocks: they become result objects with a status code, -10 for exceptions or
 * unhandled HTTP statuses, -2 for 401 and 1 for 400 where those are checked. AddTimingPlansAsync
 * alone chains two requests, creating the plan and then posting its operations under the new id.
 */
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.ViewModels;
using IOTPlatform.Views;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Iiot.Timing.Models;
using Plugin.Media.Abstractions;
using IOTPlatform.Utils;

namespace Iiot.Api
{
    public sealed partial class ApiClient
    {
        /// <summary>
        /// 个人设置头像
        /// </summary>
        public async System.Threading.Tasks.Task<ImageFileModel> PostUserHeadImageFile(MediaFile pickFile)
        {
            // The picked image goes up as one multipart part. Unlike the other methods, this one
            // sets no Authorization header itself, so the request carries whatever default header
            // is already on the shared client.
            MultipartFormDataContent multipartContent = new MultipartFormDataContent();
            // GetStream runs before the try block, so a null pickFile or a failure to open the
            // stream throws to the caller instead of becoming the -10 result.
            StreamContent streamContent = new StreamContent(pickFile.GetStream());
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The part is labelled as a raw octet stream with the fixed file name "123.jpg",
            // whatever the picked file's real name or format.
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                FileName = "123.jpg"
            };
            // Added without a field name, so the part's disposition carries only the file name set
            // above.
            multipartContent.Add(streamContent);
            try
            {
                // Uid is placed in the query string as the target user. The full URL literal
                // passes through ComConstants.ServerUrl before it is used.
                var response = await this.m_nomalClient.PostAsync(IOTPlatform.Common.ComConstants.ServerUrl($"http://203.0.113.10:5006/User/UpLoadFile?id={Uid}"), multipartContent);
                // An OK body is parsed into the image model. Any other status besides 401 falls
                // past this if/else and reaches the -10 return below.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeFileImageFromJson(jsonVar);
                }
                else if(response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // A 401 becomes status -2 with a re-login message, so callers can tell an
                    // expired session apart from a network problem.
                    return new ImageFileModel { status = -2, message = "登录超时，请重新登录" };
                }
            }
            catch
            {
            }
            // This is reached after any exception, including one from reading or parsing the body,
            // and after any status other than 200 or 401.
            return new ImageFileModel { status = -10, message = "网络异常" };
        }
        #region 时控操作项
        /// <summary>
        /// 根据id添加时控计划的操作项
        /// </summary>
        /// <param name="id">计划ID</param>
        /// <param name="span">操作项</param>

        public async System.Threading.Tasks.Task<Result> AddOperationsAsync(long id, OperationSpan[] span)
        {
            try
            {
                // The Authorization default header is set on the shared client before each
                // request, so later calls on the same client send this token too until it is
                // overwritten.
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // Id and Spans are wrapped in a PostOperations object and serialized to JSON. The
                // id also appears in the URL, so the plan id is sent twice.
                var stringContent = new StringContent(this.m_descriablize.SerializeObjectPostOperation(new PostOperations { Id = id, Spans = span }));
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // This is a relative path, resolved against the client's base address. An OK body
                // is parsed as a modify result, and server-side Status and Msg pass through
                // unchanged.
                var response = await this.m_nomalClient.PostAsync($"api/timing/v1/timing-plans/{id}/operations", stringContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            // Unlike the round-plan setters, 401 and 400 are not singled out here: every non-OK
            // status and every exception end at this -10 network result.
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 添加执行点
        /// </summary>
        /// <param name="id">时控计划ID</param>
        /// <param name="Points">时控点集合</param>

        public async System.Threading.Tasks.Task<Result> AddPointsAsync(long id, List<PostPoints> Points)
        {
            try
            {
                // Same token refresh as every timing and round method, so the header always
                // reflects the current m_token at send time.
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The whole points list is serialized as the JSON body. The same serializer is
                // used by PostPintsGroups, so both endpoints take the same point shape.
                var stringContent = new StringContent(this.m_descriablize.SerializeObjectStringFromPostPointsObject(Points));
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Points are attached to the plan through the plan id in the path, not through a
                // field in the body.
                var response = await this.m_nomalClient.PostAsync($"api/timing/v1/timing-plans/{id}/points", stringContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            // Any non-OK status or exception yields -10. No status code other than 200 is mapped
            // to its own result.
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 添加时控计划
        /// </summary>
        /// <param name="nane">名称</param>
        /// <param name="startData">开始日期</param>
        /// <param name="endData">结束日期</param>
        /// <param name="mode">类型</param>

        public async System.Threading.Tasks.Task<ResultTypr> AddTimingPlansAsync(string nane, string startData, string endData, int mode, OperationSpan[] span)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // Plan fields go as multipart form fields, not JSON. mode is sent in its decimal
                // text form, so mode 2 becomes the field value "2". The span argument is not part
                // of this first request.
                var stringContent = new MultipartFormDataContent
                {
                    {new StringContent(nane),"name" },
                    {new StringContent(startData),"startDate" },
                    {new StringContent(endData),"endDate" },
                    {new StringContent(mode.ToString()),"mode" }
                };
                // First of two requests: this one creates the plan, and the operations are posted
                // only after its id comes back.
                var response = await this.m_nomalClient.PostAsync("api/timing/v1/timing-plans", stringContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    // The result carries Status and Result, where Result is read as the id of the
                    // newly created plan.
                    var resultModel = this.m_descriablize.DeserializeResultTyprFromJson(jsonVar);
                    // A non-zero server Status skips the operations request entirely and goes to
                    // the -1 branch below.
                    if (resultModel.Status == 0)
                    {
                        // A zero id is treated as a failed creation, because operations cannot be
                        // attached to plan 0.
                        if (resultModel.Result != 0)
                        {
                            // The new id is paired with the caller's spans. This uses a different
                            // serializer method than AddOperationsAsync, though both are given a
                            // PostOperations object.
                            var stringContent1 = new StringContent(this.m_descriablize.SerializePostOperationsObjectStringFromObject(new PostOperations { Id = resultModel.Result, Spans = span }));
                            stringContent1.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            // The second request posts the operations under the new plan's id, for
                            // example timing-plans/57/operations when Result is 57.
                            var responseConten = await this.m_nomalClient.PostAsync($"api/timing/v1/timing-plans/{resultModel.Result}/operations", stringContent1);
                            if (responseConten.StatusCode == HttpStatusCode.OK)
                            {
                                // Success returns the creation result, so the caller receives the
                                // new plan id in Result. The operations response body is not read.
                                return resultModel;
                            }
                        }
                        else
                        {
                            // Both -1 branches copy the server's message, replacing null with an
                            // empty string so callers can display it without a null check.
                            var mes = resultModel.Msg;
                            return new ResultTypr { Status = -1, Msg = mes ?? "" };
                        }
                    }
                    else
                    {
                        // A server-side rejection is reported as -1, while transport problems stay
                        // at -10.
                        var mes = resultModel.Msg;
                        return new ResultTypr { Status = -1, Msg = mes ?? "" };
                    }


                }
            }
            catch
            { }
            // This is reached when the create request is not OK, when any exception occurs, or
            // when the operations request returns a non-OK status. In that last case the plan was
            // already created even though -10 is returned.
            return new ResultTypr { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 删除时控计划
        /// </summary>
        /// <param name="id">时控计划的ID</param>

        public async System.Threading.Tasks.Task<Result> DeleteTimingPlansAsync(long id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The plan is deleted by id in the path, with no body. An OK body is still parsed,
                // so the server's own Status decides whether the delete actually happened.
                var response = await this.m_nomalClient.DeleteAsync($"api/timing/v1/timing-plans/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 删除执行点
        /// </summary>
        /// <param name="id">执行点ID</param>

        public async System.Threading.Tasks.Task<Result> DeletePointsAsync(long id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // This addresses a point directly by its own id, not through the plan that owns
                // it.
                var response = await this.m_nomalClient.DeleteAsync($"api/timing/v1/points/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 删除操作
        /// </summary>
        /// <param name="id">操作ID</param>

        public async System.Threading.Tasks.Task<Result> DeleteOperationsAsync(long id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // Operations are also deleted by their own id under the top-level operations path,
                // independent of the plan.
                var response = await this.m_nomalClient.DeleteAsync($"api/timing/v1/operations/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        #endregion

        #region 次控制

        /// <summary>
        /// 新增轮控计划
        /// </summary>
        public async System.Threading.Tasks.Task<ResultTypr> PostRoundPlans(string Name, string startData, string startTime, int maxVCount, int cycleTimes, int interval, int deviceId, bool isEnabled)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // Every argument is converted to text for the form. isEnabled.ToString() yields
                // "True" or "False" with a capital first letter, and interval 30 becomes "30".
                var stringContent = new MultipartFormDataContent
                {
                    {new StringContent(Name),"name" },
                    {new StringContent(startData),"startDate" },
                    {new StringContent(startTime),"startTime" },
                    {new StringContent(maxVCount.ToString()),"maxVCount" },
                    {new StringContent(cycleTimes.ToString()),"cycleTimes" },
                    {new StringContent(interval.ToString()),"interval" },
                    {new StringContent(deviceId.ToString()),"deviceId" },
                    {new StringContent(isEnabled.ToString()),"isEnabled" }
                };
                // Round plans live under api/v1, not under the timing sub-path used by the
                // timing-plan methods above.
                var response = await this.m_nomalClient.PostAsync("api/v1/round-plans", stringContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DeserializeResultTyprFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    // Like the avatar upload, this round-plan method maps 401 to -2 and 400 to
                    // status 1, so callers can tell session expiry from invalid input.
                    return new ResultTypr { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // Status 1 is positive, unlike the negative client-side codes, so callers
                    // cannot treat every non-zero value as a network failure.
                    return new ResultTypr { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            { }
            // Any other status, such as 500, and any exception end here as -10.
            return new ResultTypr { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 向轮控计划添加执行组
        /// </summary>
        public async System.Threading.Tasks.Task<Result> PostPintsGroups(long id, List<PostPoints> Points)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The body uses the same point serializer as AddPointsAsync. The id in the path is
                // a round group id, not a plan id.
                var stringContent = new StringContent(this.m_descriablize.SerializeObjectStringFromPostPointsObject(Points));
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Points are attached to a group, and groups are created by PostPlansGroups, so
                // the group must exist before this call.
                var response = await this.m_nomalClient.PostAsync($"api/v1/round-groups/{id}/points", stringContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 新增分组操作
        /// </summary>
        public async System.Threading.Tasks.Task<Result> PostPlansGroups(long id, string Name, string openSpan)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // Only the name and the openSpan text are sent. The openSpan string goes as given,
                // with no format check on the client.
                var stringContent = new MultipartFormDataContent
                {
                    {new StringContent(Name),"name" },
                    {new StringContent(openSpan),"openSpan" }
                };
                // A group is created under the plan id from the path. The returned modify result
                // is passed back unchanged.
                var response = await this.m_nomalClient.PostAsync($"api/v1/round-plans/{id}/groups", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 获取轮控计划
        /// </summary>

        public async System.Threading.Tasks.Task<PageResult<IOTPlatform.Api.Models.Round>> GetRoundPlansAsync(int pageIndex, int pageSize)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The query uses pageIndex and pageSize in camel case. For example, page 2 of 20
                // requests api/v1/round-plans/page?pageIndex=2&pageSize=20.
                var response = await this.m_nomalClient.GetAsync($"api/v1/round-plans/page?pageIndex={pageIndex}&pageSize={pageSize}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeRoundPlansGroupsFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    // On 401 this paged query returns -2 with an empty message instead of the
                    // re-login text the other methods use.
                    return new PageResult<IOTPlatform.Api.Models.Round>() { Status = -2, Msg = "" };
                }
            }
            catch
            { }
            return new PageResult<IOTPlatform.Api.Models.Round>() { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 获得轮控详情
        /// </summary>
        public async System.Threading.Tasks.Task<EntityResult<IOTPlatform.Api.Models.Round>> GetRoundIntiAsync(int id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // A single plan is fetched by id. Only OK is parsed, and 401 and 400 fall through
                // to -10 here.
                var response = await this.m_nomalClient.GetAsync($"api/v1/round-plans/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    // The body is parsed into a single-entity wrapper around one Round.
                    return this.m_descriablize.DescriablizeRoundInitGroupsFromJson(jsonVar);
                }
            }
            catch
            { }
            return new EntityResult<IOTPlatform.Api.Models.Round>() { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 重置轮控计划
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ResetRoundPlansAsync(int id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The reset is a PUT with no body at all; the id in the path is the only input.
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/reset", null);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }

            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 删除轮控计划
        /// </summary>
        public async System.Threading.Tasks.Task<Result> DeleteRoundPlansAsync(int id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The plan is deleted by id. Whether its groups and points go with it depends on
                // the server.
                var response = await this.m_nomalClient.DeleteAsync($"api/v1/round-plans/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }

            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 获取轮控计划组
        /// </summary>
        public async System.Threading.Tasks.Task<ArrayResult<IOTPlatform.Api.Models.RoundGroups>> GetRoundGroups(long id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // This returns every group of a plan as an array result, with no paging.
                var response = await this.m_nomalClient.GetAsync($"api/v1/round-plans/{id}/groups");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeArrayResultRoundGroupsFromJson(jsonVar);
                }
            }
            catch
            { }
            return new ArrayResult<IOTPlatform.Api.Models.RoundGroups>() { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 查询次控组点
        /// </summary>
        public async System.Threading.Tasks.Task<ArrayResult<IOTPlatform.Api.Models.RoundPoints>> GetRoundPoints(long id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The points of one group are listed by the group id, the same path that
                // PostPintsGroups posts to.
                var response = await this.m_nomalClient.GetAsync($"api/v1/round-groups/{id}/points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeRoundPointsGroupsFromJson(jsonVar);
                }
            }
            catch
            { }
            return new ArrayResult<IOTPlatform.Api.Models.RoundPoints>() { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 删除次控分组
        /// </summary>

        public async System.Threading.Tasks.Task<Result> DeleteRoundGroupAsync(long id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // A group is removed by its own id under round-groups.
                var response = await this.m_nomalClient.DeleteAsync($"api/v1/round-groups/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 删除组控执行点
        /// </summary>

        public async System.Threading.Tasks.Task<Result> DeleteRoundGroupPoinsAsync(int id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // A group point is removed by its own id under a separate round-group-points path,
                // not nested under its group. This method takes an int id where the group methods
                // take a long.
                var response = await this.m_nomalClient.DeleteAsync($"api/v1/round-group-points/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改周期，及间隔时间
        /// </summary>
        public async System.Threading.Tasks.Task<Result> ModifyRoundIntervalPathAsync(int id, int startTime)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The value passed as startTime is sent as the form field interval, and the
                // request goes to the interval endpoint below.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(startTime.ToString()) , "interval"}
                };
                // Each setter targets one field through its own sub-path, so changing one property
                // never resends the rest of the plan.
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/interval", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改时间
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundTimePathAsync(int id, string startTime)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The startTime string is forwarded as given, so its format must match what the
                // server expects.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(startTime) ,"startTime"}
                };
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/start-time", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改分组点控时间
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundGoupsTimePathAsync(long id, string startTime)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // For a group, the startTime argument is sent as the openSpan field, the same
                // field name used when the group was created.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(startTime) ,"openSpan"}
                };
                // The field sent is openSpan while the endpoint path ends in start-date.
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-groups/{id}/start-date", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改日期
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundStartDataPathAsync(int id, string startData)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The start date is sent as the startDate form field, the same name PostRoundPlans
                // uses when it creates a plan.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(startData) ,"startDate"}
                };
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/start-date", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 启用、取消/禁用 次控计划
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundSendStatusPathAsync(int id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The id goes both in the path and as a form field. The endpoint is used both to
                // enable and to disable the plan, and the request itself carries no on/off flag.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(id.ToString()) , "id"}
                };
                // This maps 401 and 400 like the other setters. The start and stop methods below
                // check only for OK.
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/send", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 手动启动次控计划
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundStartStatusPathAsync(int id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // This starts the plan manually. The body repeats the id already in the path.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(id.ToString()) , "id"}
                };
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/start", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }

            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 手动停止次控计划
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundStopStatusPathAsync(int id)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // This stops the plan manually, with the same body shape as start. Any non-OK
                // status, 401 included, ends as -10.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(id.ToString()) , "id"}
                };
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/stop", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改最大的次数
        /// </summary>
        public async System.Threading.Tasks.Task<Result> ModifyRoundmaxVCountPathAsync(int id, int maxVCount)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The count goes as decimal text, so a maxVCount of 5 becomes "5". No range is
                // checked on the client.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(maxVCount.ToString()) , "maxVCount"}
                };
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/max-v-count", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改周期次数
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundCycleTimesPathAsync(int id, int cycleTimes)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The cycle count is sent alone to its own endpoint. Like the max count setter,
                // only OK is parsed.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(cycleTimes.ToString()) , "cycleTimes"}
                };
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-plans/{id}/cycle-times", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
            }
            catch
            { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 修改分组名称
        /// </summary>

        public async System.Threading.Tasks.Task<Result> ModifyRoundGroupNameAsync(long id, string description)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // The description argument is sent under the form field name, so it replaces the
                // group's name.
                var stringContent = new MultipartFormDataContent()
                {
                    { new StringContent(description) , "name"}
                };
                var response = await this.m_nomalClient.PutAsync($"api/v1/round-groups/{id}/name", stringContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        #endregion

        #region LEDS列表
        /// <summary>
        /// 获得LED设备列表
        /// </summary>
        /// <param name="pageIndex">当前页码，从1开始</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="where">筛选条件，可以按照ID/标签/识别卡号/序列号中的一个字段进行快速筛选</param>
        public async System.Threading.Tasks.Task<PageResult<IOTPlatform.Api.Models.LEDValue>> GetLEDPageAsync(int pageIndex, int pageSize, string where)
        {
            try
            {
                this.m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.m_token);
                // A null filter becomes an empty string, and the filter is URL-escaped, so "A B"
                // becomes A%20B and "&" becomes %26 rather than breaking the query. The page keys
                // here are lower case, unlike the round-plan paging.
                var response = await this.m_nomalClient.GetAsync($"api/v1/leds/page?pageindex={pageIndex}&pagesize={pageSize}&where={Uri.EscapeDataString(where ?? "")}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var jsonVar = await response.Content.ReadAsStringAsync();
                    return this.m_descriablize.DescriablizeLEDPageGroupsFromJson(jsonVar);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)//401
                {
                    // 401 on the LED list keeps the re-login message, so the caller can send the
                    // user back to login.
                    return new PageResult<IOTPlatform.Api.Models.LEDValue>() { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)//400
                {
                    // 400 maps to 1, for example when the page arguments are rejected by the
                    // server.
                    return new PageResult<IOTPlatform.Api.Models.LEDValue>() { Status = 1, Msg = "参数无效" };

                }
            }
            catch
            { }
            // Exceptions and other statuses yield an empty page result marked -10.
            return new PageResult<IOTPlatform.Api.Models.LEDValue>() { Status = -10, Msg = "网络异常" };
        }


        #endregion
    }
}
