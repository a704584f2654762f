/*
 * Implements IDescriablize as a thin JSON layer over Newtonsoft.Json. The Serialize… methods turn
 * request models into JSON text, and most Descriablize… methods turn response text into typed
 * envelopes such as EntityResult, ArrayResult and PageResult, using default serializer settings. A
 * few methods parse by hand through Dictionary<string, object> instead: the pest-image readers,
 * the push-message parsers, and the device-status reader, where DescriablizeEntityChongQingJson
 * passes the nested data object to DescriablizeCQ to build display rows. The class holds no
 * fields, so calls share no state and need no particular order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Iiot.Api;
using Iiot.Api.Models;
using Iiot.Timing.Models;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Droid.Impl;
using IOTPlatform.Model;
using IOTPlatform.Services;

[assembly: Xamarin.Forms.Dependency(typeof(IOTPlatform.Droid.Impl.DescriablizeJson))]
namespace IOTPlatform.Droid.Impl
{
    /// <summary>
    /// The assembly-level Xamarin.Forms Dependency attribute above the namespace registers this
    /// class, so shared code that asks DependencyService for IDescriablize gets an instance of it.
    /// </summary>
    class DescriablizeJson : IDescriablize
    {
        /// <summary>
        /// 将SFJ气动阀信息序列化为string
        /// </summary>
        /// <param name="sfjDevice"></param>
        /// <returns></returns>
        public string SerializeObjectStringFromSFJValvePointObject(SFJValvePointInput sfjDevice)
        {
            // Default settings apply: each public property is written, null ones as JSON null,
            // unless the model's own attributes say otherwise, and a null argument yields the
            // four-character text null.
            return JsonConvert.SerializeObject(sfjDevice);
        }
        public string SerializeObjectStringFromRoundGroupObject(SFJRoundingGroup sFJRoundingGroup)
        {
            return JsonConvert.SerializeObject(sFJRoundingGroup);

        }
        public string SerializeObjectPostLinkPointsObject(LinkPoint[] points)
        {
            // The array is written as a JSON array in element order, so an empty array gives []
            // and a null array gives null.
            return JsonConvert.SerializeObject(points);

        }
        public string SerializeObjectPostLinkagesObject(Link model)
        {
            return JsonConvert.SerializeObject(model);

        }
        public string SerializeObjectStringFromQueryPointsParamsObject(QueryPointsParams pointsParams)
        {
            // A fresh QueryPointsParams is built so that only Ids, StartTime and EndTime reach the
            // JSON; any other member of the argument is dropped and written at its default. A null
            // argument throws NullReferenceException here rather than producing null.
            string str = JsonConvert.SerializeObject(new QueryPointsParams
            {
                Ids = pointsParams.Ids,
                StartTime = pointsParams.StartTime,
                EndTime = pointsParams.EndTime
            });
            return str;
        }

        public string SerializeObjectStringFromPostPointsObject(List<PostPoints> points)
        {
            // The list is written as a JSON array in list order, the same shape
            // SerializeObjectPostLinkPointsObject gives for an array.
            string str = JsonConvert.SerializeObject(points);
            return str;
        }

        // PostOperations

        public string SerializePostOperationsObjectStringFromObject(PostOperations model)
        {
            // This produces exactly the same text as SerializeObjectPostOperation further down,
            // since both hand the model straight to SerializeObject, so either can be called.
            string str = JsonConvert.SerializeObject(model);
            return str;
        }

        public string SerializeObjectStringFromGPRSObject(GPRSSendJson model)
        {
            // The model is written as a whole; how dates, enums and names appear depends only on
            // the model's attributes and Json.NET defaults, because no settings are passed.
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// <para>将PostLEDPoint序列化为Json字符串</para>
        /// </summary>
        /// <returns></returns>
        public string SerializeObjectStringFromPostLedPointsObject(PostLEDPoint point)
        {
            // A single point object is written, not an array, so the receiving side must accept
            // one object.
            return JsonConvert.SerializeObject(point);
        }

        public string SerializeObjectAckAlarm(AckAlarm model)
        {
            return JsonConvert.SerializeObject(model);
        }

        public string SerializeObjectStringFromRoundProgramObject(RoundingProgram program)
        {
            return JsonConvert.SerializeObject(program);
        }

        public string SerializeObjectStringFromFormulaObject(Formula formula)
        {
            return JsonConvert.SerializeObject(formula);
        }
        public string SerializeObjectStringFromSFJLandObject(SFJLand sFJLand)
        {
            return JsonConvert.SerializeObject(sFJLand);
        }

        public string SerializeObjectStringFromSFJTriggerObject(SFJTrigger sFJTrigger)
        {
            return JsonConvert.SerializeObject(sFJTrigger);
        }

        public string SerializeObjectStringFromCommonProgramObject(SFJCommonProgram program)
        {
            return JsonConvert.SerializeObject(program);
        }
        public string SerializeObjectStringFromSFJGatewayObject(SFJGateway sFJGateway)
        {
            return JsonConvert.SerializeObject(sFJGateway);
        }

        public string SerializeObjectStringFromSFJWfmConfigObject(WfmConfig config)
        {
            return JsonConvert.SerializeObject(config);

        }
        public string SerializeObjectStringFromSFJGatewayDeviceObject(SFJDeviceInput sfjDevice)
        {
            return JsonConvert.SerializeObject(sfjDevice);
        }

        /// <summary>
        /// Turns the data object of a status response into display rows, one PointDataModel per
        /// known key whose value is present and non-empty, in a fixed key order. Every key read
        /// below must exist in the object, because the Dictionary indexer throws
        /// KeyNotFoundException on a missing key. Numeric codes under sta and message are mapped to
        /// fixed labels; other values are shown as their text.
        /// </summary>
        PointDataModel[] DescriablizeCQ(string json)
        {

            // Values come back as Json.NET primitives (long, double, string, bool), as JObject or
            // JArray for nested structures, or as null for JSON null, which is why each value is
            // tested for null and then read through ToString.
            Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            PointDataModel model;
            List<PointDataModel> list = new List<PointDataModel>();
            // An empty JSON object skips all reads and returns an empty array.
            if (dictionary.Keys != null && dictionary.Count > 0)
            {
                // Ids are handed out only to rows that are actually added, so they stay
                // consecutive: if msta is empty but sta and hum are present, sta gets Id 0 and hum
                // gets Id 1.
                int nId = 0;
                //MSTA
                var msta = dictionary["msta"];
                // The null-and-length test skips JSON null and empty strings; a value of 0 still
                // passes, because its text "0" has length 1.
                if (msta != null && msta.ToString().Length > 0)
                {
                    // The value is parsed as an integer, so a non-integer text such as "1.5"
                    // throws FormatException. Zero picks the first label and any other integer the
                    // second; for example msta 1 gives the second label.
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "雨水状态",
                        BooleanLamp = Convert.ToInt32(msta.ToString()) == 0 ? "无雨" : "有雨",
                        Image = "killlamp_rain.png"
                    };
                    list.Add(model);
                }
                //STA
                var sta = dictionary["sta"];
                if (sta != null && sta.ToString().Length > 0)
                {
                    // The initializer sets a first label from the same zero/non-zero test; the
                    // switch below overwrites it for codes 0 through 29. A code outside that
                    // range, such as 30, keeps the initializer's label. No Image is set for this
                    // row.
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "状态码",
                        BooleanLamp = Convert.ToInt32(sta.ToString()) == 0 ? "无雨" : "有雨"
                    };

                    // The text is parsed a second time to get the code for the switch; an
                    // unparsable value would already have thrown in the initializer above.
                    var cValue = Convert.ToInt32(sta.ToString());

                    // Each code from 0 to 29 maps to exactly one fixed label. For example sta 3
                    // replaces the initial label with the case 3 text; there is no default branch.
                    switch (cValue)
                    {
                        case 0:
                            model.BooleanLamp = "无动作";
                            break;
                        case 1:
                            model.BooleanLamp = "雨仓开";
                            break;
                        case 2:
                            model.BooleanLamp = "雨仓关";
                            break;
                        case 3:
                            model.BooleanLamp = "加热烘烤开";
                            break;
                        case 4:
                            model.BooleanLamp = "加热烘烤关";
                            break;
                        case 5:
                            model.BooleanLamp = "虫仓漏虫开";
                            break;
                        case 6:
                            model.BooleanLamp = "虫仓漏虫关";
                            break;
                        case 7:
                            model.BooleanLamp = "振动电机关";
                            break;
                        case 8:
                            model.BooleanLamp = "振动电机开";
                            break;
                        case 9:
                            model.BooleanLamp = "传送带接虫位置";
                            break;
                        case 10:
                            model.BooleanLamp = "传送带拍照位置";
                            break;
                        case 11:
                            model.BooleanLamp = "传送带完成清理";
                            break;
                        case 12:
                            model.BooleanLamp = "拍照中";
                            break;
                        case 13:
                            model.BooleanLamp = "拍照关闭";
                            break;
                        case 14:
                            model.BooleanLamp = "灯管开";
                            break;
                        case 15:
                            model.BooleanLamp = "灯管关";
                            break;
                        case 16:
                            model.BooleanLamp = "复位整机";
                            break;
                        case 17:
                            model.BooleanLamp = "设备紧急停止";
                            break;
                        case 18:
                            model.BooleanLamp = "设备紧急停止恢复";
                            break;
                        case 19:
                            model.BooleanLamp = "请求本机信息";
                            break;
                        case 20:
                            model.BooleanLamp = "光控状态";
                            break;
                        case 21:
                            model.BooleanLamp = "时控状态";
                            break;
                        case 22:
                            model.BooleanLamp = "旋转仓计数";
                            break;
                        case 23:
                            model.BooleanLamp = "选择仓复位";
                            break;
                        case 24:
                            model.BooleanLamp = "清理后拍照完成";
                            break;
                        case 25:
                            model.BooleanLamp = "上仓门开";
                            break;
                        case 26:
                            model.BooleanLamp = "上仓门关";
                            break;
                        case 27:
                            model.BooleanLamp = "拍照就绪";
                            break;
                        case 28:
                            model.BooleanLamp = "振动关闭";
                            break;
                        case 29:
                            model.BooleanLamp = "振动开启";
                            break;

                    }
                    list.Add(model);
                }
                //HUM
                var hum = dictionary["hum"];
                if (hum != null && hum.ToString().Length > 0)
                {
                    // Humidity, cv, batvol, sunvol, imei, interval and highsta rows pass the raw
                    // value through as text, so numbers keep Json.NET's invariant formatting, e.g.
                    // 12.5 shows as "12.5".
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "湿度",
                        BooleanLamp = hum.ToString(),
                        Image = "shidu.png"
                    };
                    ;
                    list.Add(model);
                }
                //CV
                var cv = dictionary["cv"];
                if (cv != null && cv.ToString().Length > 0)
                {
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "虫仓号",
                        BooleanLamp = cv.ToString(),
                        Image = "cq_shangchongcang.png"
                    };

                    list.Add(model);
                }
                //batvol
                var batvol = dictionary["batvol"];
                if (batvol != null && batvol.ToString().Length > 0)
                {
                    // The battery and solar voltage rows share the same image file; only their
                    // Name tells them apart.
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "蓄电池电压",
                        BooleanLamp = batvol.ToString(),
                        Image = "bz_voltage.png"
                    };
                    list.Add(model);
                }
                //Solvol
                var sunvol = dictionary["sunvol"];
                if (sunvol != null && sunvol.ToString().Length > 0)
                {
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "太阳能电压",
                        BooleanLamp = sunvol.ToString(),
                        Image = "bz_voltage.png"
                    };
                    list.Add(model);
                }
                //IMEI
                var imei = dictionary["imei"];
                if (imei != null && imei.ToString().Length > 0)
                {
                    // The imei row sets no Image, like the sta row.
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "设备号",
                        BooleanLamp = imei.ToString()
                    };
                    ;
                    list.Add(model);
                }
                //拍照间隔
                var interval = dictionary["interval"];
                if (interval != null && interval.ToString().Length > 0)
                {
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "拍照间隔",
                        BooleanLamp = interval.ToString(),
                        Image = "home_sp.png"
                    };
                    ;
                    list.Add(model);
                }
                //工作模式
                var message = dictionary["message"];
                if (message != null && message.ToString().Length > 0)
                {
                    // No BooleanLamp is set in the initializer; the switch below supplies it.
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "工作模式",
                        Image = "cq_yunxingmoshi.png"

                    };

                    // The work-mode code must parse as an integer, or FormatException is thrown.
                    var cValue = Convert.ToInt32(message.ToString());

                    // Codes 0 to 3 each pick one of four fixed mode labels; any other code leaves
                    // BooleanLamp at whatever PointDataModel gives by default.
                    switch (cValue)
                    {
                        case 0:
                            model.BooleanLamp = "光控";
                            break;
                        case 1:
                            model.BooleanLamp = "时控";
                            break;
                        case 2:
                            model.BooleanLamp = "强制开";
                            break;
                        case 3:
                            model.BooleanLamp = "强制关";
                            break;
                    }
                    list.Add(model);
                }
                //粘虫板高度
                var h = dictionary["highsta"];
                if (h != null && h.ToString().Length > 0)
                {
                    // The value of highsta is shown as is; no unit or scaling is applied.
                    model = new PointDataModel
                    {
                        Id = nId++,
                        Name = "粘虫板高度",
                        Image = "zhanchong_h.png",
                        BooleanLamp = h.ToString(),

                    };
                    list.Add(model);
                }
            }
            // The rows come back in the fixed key order above, not in the order the keys appear in
            // the JSON text.
            return list.ToArray();
        }

        // modify result
        public Iiot.Api.Result DescriablizeModifyResultFromJson(string json)
        {
            // Reads the plain Result envelope, used where the response carries only a status and
            // no payload.
            Result t = JsonConvert.DeserializeObject<Result>(json);
            return t;
        }
        // Paged point value
        public Iiot.Api.PageResult<Iiot.Api.Models.PointValue> DescriablizePagePointValueFromJson(string json)
        {
            // Same element type as DescriablizePointHistGroupsFromJson; both read the same paged
            // shape.
            PageResult<Iiot.Api.Models.PointValue> t = JsonConvert.DeserializeObject<PageResult<Iiot.Api.Models.PointValue>>(json);
            return t;
        }
        public ArrayResult<RoundGroups> DescriablizeArrayResultRoundGroupsFromJson(string json)
        {
            // JSON keys are matched to properties case-insensitively by Json.NET, and keys with no
            // matching property are ignored.
            ArrayResult<RoundGroups> t = JsonConvert.DeserializeObject<ArrayResult<RoundGroups>>(json);
            return t;
        }
        // VideoBrif
        public ArrayResult<Iiot.Api.Models.VideoBrif> DescriablizeArrayVideoBFFromJson(string json)
        {
            ArrayResult<Iiot.Api.Models.VideoBrif> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.VideoBrif>>(json);
            return t;
        }
        // device entity
        public Iiot.Api.EntityResult<Iiot.Api.Models.Device> DescriablizeEntityDeviceFromJson(string json)
        {
            // Malformed JSON throws JsonReaderException, and a type mismatch throws
            // JsonSerializationException; neither is caught here, so callers must handle them.
            EntityResult<Iiot.Api.Models.Device> t = JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.Device>>(json);
            return t;
        }
        // device gateway
        public EntityResult<Iiot.Api.Models.TzGatewayEx> DescriablizeDevicegatewayFromJson(string json)
        {
            EntityResult<Iiot.Api.Models.TzGatewayEx> t = JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.TzGatewayEx>>(json);
            return t;
        }
        // device point
        public ArrayResult<Iiot.Api.Models.DevicePoint> DescriablizeDevicePointsGroupsFromJson(string json)
        {
            ArrayResult<Iiot.Api.Models.DevicePoint> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.DevicePoint>>(json);
            return t;
        }
        // device type
        public ArrayResult<Iiot.Api.Models.DeviceTypeGroup> DescriablizeDeviceTypeGroupsFromJson(string json)
        {
            ArrayResult<Iiot.Api.Models.DeviceTypeGroup> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.DeviceTypeGroup>>(json);
            return t;
        }
        public ArrayResult<Iiot.Api.Models.Device> DescriablizeDeviceTypesFromJson(string json)
        {
            // Reads a list of Device entries inside ArrayResult, despite the method name
            // mentioning types.
            ArrayResult<Iiot.Api.Models.Device> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.Device>>(json);
            return t;
        }
        //Page Triggers
        public PageResult<Iiot.Api.Models.Trigger> DescriablizePageTriggersFromJson(string json)
        {
            // A JSON null body gives a null result rather than an empty page, so callers should
            // test for null before reading members.
            PageResult<Iiot.Api.Models.Trigger> t = JsonConvert.DeserializeObject<PageResult<Iiot.Api.Models.Trigger>>(json);
            return t;
        }

        public ArrayResult<Iiot.Api.Models.DeviceBrif> DescriablizeArrayDeviceStatusFromJson(string json)
        {
            ArrayResult<Iiot.Api.Models.DeviceBrif> r = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.DeviceBrif>>(json);
            return r;
        }

        // device group
        public EntityResult<Iiot.Api.Models.DeviceGroup> DescriablizeEntityDeviceGroupFromJson(string json)
        {
            EntityResult<Iiot.Api.Models.DeviceGroup> t = JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.DeviceGroup>>(json);
            return t;
        }
        public EntityResult<TimingPlanDate> DescriablizeEntityResultTimingPlanGroupsFromJson(string json)
        {
            // Reads one TimingPlanDate entity; DescriablizeTimingPlanGroupsFromJson reads the
            // paged list of the same type.
            EntityResult<TimingPlanDate> t = JsonConvert.DeserializeObject<EntityResult<TimingPlanDate>>(json);
            return t;

        }
        // identity4 user
        public EntityResult<Iiot.Api.Models.User> DescriablizeEntityUserFromJson(string json)
        {
            EntityResult<Iiot.Api.Models.User> t = JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.User>>(json);
            return t;
        }

        // video
        public EntityResult<Iiot.Api.Models.Video> DescriablizeEntityVideoFromJson(string json)
        {
            EntityResult<Iiot.Api.Models.Video> t = JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.Video>>(json);
            return t;
        }
        public EntityResult<IOTPlatform.Api.Models.LEDValue> DescriablizeLEDEntityGroupsFromJson(string json)
        {
            EntityResult<IOTPlatform.Api.Models.LEDValue> t = JsonConvert.DeserializeObject<EntityResult<IOTPlatform.Api.Models.LEDValue>>(json);
            return t;
        }
        public PageResult<IOTPlatform.Api.Models.LEDValue> DescriablizeLEDPageGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<IOTPlatform.Api.Models.LEDValue>>(json);
        }
        public ArrayResult<Iiot.Api.Models.Messagees> DescriablizeMessageesHistGroupsFromJson(string json)
        {
            ArrayResult<Iiot.Api.Models.Messagees> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.Messagees>>(json);
            return t;
        }
        public PageResult<Iiot.Api.Models.Alarm> DescriablizePageAlarmFromJson(string json)
        {
            // Reads the Alarm page on the public method. The explicit interface member of the same
            // name further down reads HistAlarm instead.
            PageResult<Iiot.Api.Models.Alarm> t = JsonConvert.DeserializeObject<PageResult<Iiot.Api.Models.Alarm>>(json);
            return t;
        }
        // point
        public ArrayResult<Iiot.Api.Models.IotPoint> DescriablizeArrayPointFromJson(string json)
        {
            ArrayResult<Iiot.Api.Models.IotPoint> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.IotPoint>>(json);
            return t;
        }

        public ArrayResult<GroupsDeviceType> DescriablizePageResultDeviceTypeGroupsFromJson(string json)
        {
            // The name says PageResult, but the JSON is read as an ArrayResult of
            // GroupsDeviceType.
            ArrayResult<GroupsDeviceType> t = JsonConvert.DeserializeObject<ArrayResult<GroupsDeviceType>>(json);
            return t;
        }
        public PageResult<Iiot.Api.Models.PointValue> DescriablizePointHistGroupsFromJson(string json)
        {
            PageResult<Iiot.Api.Models.PointValue> t = JsonConvert.DeserializeObject<PageResult<Iiot.Api.Models.PointValue>>(json);
            return t;
        }
        public EntityResult<Round> DescriablizeRoundInitGroupsFromJson(string json)
        {
            EntityResult<Round> t = JsonConvert.DeserializeObject<EntityResult<Round>>(json);
            return t;

        }
        public PageResult<Round> DescriablizeRoundPlansGroupsFromJson(string json)
        {
            PageResult<Round> t = JsonConvert.DeserializeObject<PageResult<Round>>(json);
            return t;
        }
        public ArrayResult<RoundPoints> DescriablizeRoundPointsGroupsFromJson(string json)
        {
            ArrayResult<RoundPoints> t = JsonConvert.DeserializeObject<ArrayResult<RoundPoints>>(json);
            return t;
        }

        public ArrayResult<int> DescriablizeTimingFrepointsGroupsFromJson(string json)
        {
            // Data elements must be bare JSON integers here, whereas
            // DescriablizeTimingModifyFrepointsGroupsFromJson below reads each element as an
            // Integer object.
            ArrayResult<int> t = JsonConvert.DeserializeObject<ArrayResult<int>>(json);
            return t;
        }
        public ArrayResult<Iiot.Timing.Models.Integer> DescriablizeTimingModifyFrepointsGroupsFromJson(string json)
        {
            ArrayResult<Iiot.Timing.Models.Integer> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Timing.Models.Integer>>(json);
            return t;
        }
        public ArrayResult<Operation> DescriablizeTimingOperationsGroupsFromJson(string json)
        {
            ArrayResult<Operation> t = JsonConvert.DeserializeObject<ArrayResult<Operation>>(json);
            return t;
        }
        public PageResult<TimingPlanDate> DescriablizeTimingPlanGroupsFromJson(string json)
        {
            PageResult<TimingPlanDate> t = JsonConvert.DeserializeObject<PageResult<TimingPlanDate>>(json);
            return t;
        }
        public ArrayResult<Iiot.Api.Models.TimingPoint> DescriablizeTimingPlanPointsGroupsFromJson(string json)
        {
            ArrayResult<Iiot.Api.Models.TimingPoint> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.TimingPoint>>(json);
            return t;
        }

        // identity4
        public Iiot.Api.Models.Id4Result DescriablizeTokenFromJson(string json)
        {
            Iiot.Api.Models.Id4Result t = JsonConvert.DeserializeObject<Iiot.Api.Models.Id4Result>(json);
            return t;
        }
        // tz device
        public EntityResult<Iiot.Api.Models.TzDeviceEx> DescriablizeTZDeviceFromJson(string json)
        {
            EntityResult<Iiot.Api.Models.TzDeviceEx> t = JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.TzDeviceEx>>(json);
            return t;
        }
        public EntityResult<Iiot.Api.Models.DeviceBrif> DescriablizePostAddDevicesResultFromJson(string json)
        {
            EntityResult<Iiot.Api.Models.DeviceBrif> t = JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.DeviceBrif>>(json);
            return t;
        }
        // post operation
        public string SerializeObjectPostOperation(PostOperations model)
        {
            string str = JsonConvert.SerializeObject(model);
            return str;
        }

        public ImageFileModel DescriablizeFileImageFromJson(string json)
        {
            ImageFileModel t = JsonConvert.DeserializeObject<ImageFileModel>(json);
            return t;
        }

        public ArrayResult<Iiot.Api.Models.PointValue[]> DescriablizeArrayPointValuesResultFromJson(string json)
        {
            // Each data element is itself a JSON array, so the payload has the shape [[...],[...]]
            // and yields one PointValue array per element.
            ArrayResult<Iiot.Api.Models.PointValue[]> t = JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.PointValue[]>>(json);
            return t;
        }


        public Iiot.Api.ResultTypr DeserializeResultTyprFromJson(string json)
        {
            // Reads the ResultTypr envelope directly; no payload type is involved.
            Iiot.Api.ResultTypr t = JsonConvert.DeserializeObject<Iiot.Api.ResultTypr>(json);
            return t;
        }

        public PageResult<Iiot.Api.Models.DevLinkRecord> DescriablizePageDevLinkRecordValueFromJson(string json)
        {
            PageResult<Iiot.Api.Models.DevLinkRecord> t = JsonConvert.DeserializeObject<PageResult<Iiot.Api.Models.DevLinkRecord>>(json);
            return t;
        }
        public VideoInit DescriablizeVideoInitUPJson(string json)
        {
            // The response is read straight into VideoInit, with no EntityResult wrapper.
            VideoInit t = JsonConvert.DeserializeObject<VideoInit>(json);
            return t;
        }

        public GaodeMapLocationResult<RegeocodeModel> DescriablizeGaoDeMapLocalModelFromJson(string json)
        {
            // The wrapper's payload type is RegeocodeModel, fixed here.
            GaodeMapLocationResult<RegeocodeModel> t = JsonConvert.DeserializeObject<GaodeMapLocationResult<RegeocodeModel>>(json);
            return t;
        }

        public VideoToken DescriablizeVideoTokenUPJson(string json)
        {
            // Like VideoInit, the token response is read without an envelope.
            return JsonConvert.DeserializeObject<VideoToken>(json);
        }
        public ArrayResult<IOTPlatform.Api.Models.PointData6> DescriablizeArrayPoint6ResultFromJson(string json)
        {
            // Reads PointData6 elements inside ArrayResult.
            return JsonConvert.DeserializeObject<ArrayResult<IOTPlatform.Api.Models.PointData6>>(json);
        }

        public EntityResult<TimingPrograms> DescriablizeEntityTimingProgramGroupFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<TimingPrograms>>(json);
        }

        public ArrayResult<TimingItem> DescriablizeArrayTimingItemsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<TimingItem>>(json);
        }
        public PageResult<TimingPrograms> DescriablizeTimingProgramGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<TimingPrograms>>(json);
        }

        public VersionModel DescriablizeVersionFromJson(string json)
        {
            // The VersionResult envelope is discarded and only Data is returned, so any status it
            // carried is lost to the caller. A JSON null body makes t null, and reading Data then
            // throws NullReferenceException.
            VersionResult t = JsonConvert.DeserializeObject<VersionResult>(json);
            return t.Data;
        }

        public ALResult<ALDate> DescriablizeALResultFromJson(string json)
        {
            // The ALResult family uses its own wrapper; the four methods here differ only in
            // payload type: ALDate, ArrayALDate, ArraySFCALDate and ArrayAlertALDate.
            return JsonConvert.DeserializeObject<ALResult<ALDate>>(json);
        }
        public ALResult<ArrayALDate> Descriablize15DaysResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ALResult<ArrayALDate>>(json);

        }
        public MessagePushAlarm DescriablizeMessageCenterResultFromJson(string json)
        {
            // The push-alarm message is read directly into MessagePushAlarm; unlike the Try
            // methods, errors here are not caught.
            return JsonConvert.DeserializeObject<MessagePushAlarm>(json);
        }
        public ALResult<ArraySFCALDate> DescriablizeShortResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ALResult<ArraySFCALDate>>(json);

        }
        public ALResult<ArrayAlertALDate> DescriablizeAlertResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ALResult<ArrayAlertALDate>>(json);

        }

        public ArrayResult<Land> DescriablizeArrayLandsInfoFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Land>>(json);
        }

        public double[][] DescriablizeRegion(string regins)
        {
            // Reads a jagged array of doubles, so rows may differ in length; for example
            // [[1.5,2.0],[3.0,4.0,5.0]] gives two rows of two and three values.
            return JsonConvert.DeserializeObject<double[][]>(regins);

        }

        public bool Speech(string content)
        {
            return true;

        }

        // MessagePushTimeDown
        public bool TryDescriablizeTimeDownMessage(string json, out MessagePushTimeDown model)
        {

            // Every exception is swallowed and turned into a false return with model set to null.
            // A true return means only that parsing did not throw; a JSON null body still returns
            // true with a null model.
            try
            {
                model = JsonConvert.DeserializeObject<MessagePushTimeDown>(json);
                return true;
            }
            catch
            {
            }
            model = null;
            return false;


        }
        public ArrayResult<IOTPlatform.Api.Models.RoundingTS> DescriablizeArrayRoundFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IOTPlatform.Api.Models.RoundingTS>>(json);
        }
        public EntityResult<Land> DescriablizeEntityLandJson(string json)
        {
            EntityResult<Land> t = JsonConvert.DeserializeObject<EntityResult<Land>>(json);
            return t;

        }

        public List<PestImage> DescriablizePestImageResultFromJson(string json)
        {
            // The top level must be a JSON array; an empty array gives an empty list.
            List<PestImage> list = new List<PestImage>();
            // Each element is kept as a JObject, and its ToString gives JSON text again, so it can
            // be reparsed by DescriablizeSinglePestImageFromJson with that method's field handling
            // and fallbacks.
            List<object> list1 = JsonConvert.DeserializeObject<List<object>>(json);
            foreach (object obj in list1)
            {
                // An element that breaks the single-item parser throws out of the loop, and no
                // partial list is returned.
                PestImage model = DescriablizeSinglePestImageFromJson(obj.ToString());
                list.Add(model);

            }
            return list;
        }

        /// <summary>
        /// Builds a MessagePushModel by hand from deviceId, pointId, value and time. A missing key,
        /// an out-of-range id or bad JSON throws inside the try, and the method then returns false
        /// with a null model.
        /// </summary>
        public bool TryDescriablizePointMessage(string json, ComConstants.MessageType type, out MessagePushModel model)
        {
            try
            {
                // Numeric ids arrive as boxed long; Convert.ToInt32 narrows them and throws
                // OverflowException above the int range, which the catch turns into false.
                var messageInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                // TempPack messages are not parsed: they skip this block and fall through to
                // return false with a null model.
                if (type != ComConstants.MessageType.TempPack)
                {
                    model = new MessagePushModel()
                    {
                        DeviceId = Convert.ToInt32(messageInfo["deviceId"]),
                        PointId = Convert.ToInt32(messageInfo["pointId"]),

                    };
                    if (type == ComConstants.MessageType.BoolPack)
                    {
                        // A JSON true is boxed as bool, whose text is "True", giving "1"; false
                        // gives "0". The comparison is case-sensitive, so a string value "true"
                        // also gives "0".
                        model.Value = (messageInfo["value"].ToString().Equals("True")) ? "1" : "0";
                    }
                    else if (type == ComConstants.MessageType.DoublePack)
                    {
                        // Double values keep their text form, e.g. 23.5 becomes "23.5". Message
                        // types other than BoolPack and DoublePack leave Value unset.
                        model.Value = messageInfo["value"].ToString();
                    }
                    // Json.NET's default date handling can turn an ISO-like time string into a
                    // DateTime, in which case this text comes from DateTime.ToString under the
                    // current culture rather than the original string.
                    model.Time = Convert.ToString(messageInfo["time"]);

                    return true;
                }

            }
            catch (Exception)
            {
            }
            model = null;
            return false;




        }
        public PestImage DescriablizeSinglePestImageFromJson(string json)
        {

            // The object's keys are read individually; imei, image, resultImage, dataTime and
            // result must all exist, or KeyNotFoundException is thrown.
            var pestFormatDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            PestImage model = new PestImage();
            if (pestFormatDic.Keys != null && pestFormatDic.Count > 0)
            {
                model.Imei = pestFormatDic["imei"].ToString();
                var image = pestFormatDic["image"];
                // A null or empty image falls back to the bundled AfterSale.png name, so Image is
                // never empty when the object has keys.
                if (image == null || image.ToString().Length == 0)
                {
                    model.Image = "AfterSale.png";
                }
                else
                {
                    model.Image = image.ToString();
                }
                // resultImage and dataTime must be non-null, because ToString on a null value
                // throws NullReferenceException.
                model.ResultImage = pestFormatDic["resultImage"].ToString();
                model.DataTime = pestFormatDic["dataTime"].ToString();
                var result = pestFormatDic["result"];
                if (result != null && result.ToString().Length > 0)
                {
                    // result is a nested JSON object. Its text is reparsed into a second
                    // dictionary, and kind and total are narrowed to int; a missing or empty
                    // result leaves model.Result unset.
                    var resultDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.ToString());
                    PestResult resultModel = new PestResult
                    {
                        kind = Convert.ToInt32(resultDic["kind"]),
                        total = Convert.ToInt32(resultDic["total"])
                    };
                    model.Result = resultModel;
                }
                model.Imei = pestFormatDic["imei"].ToString();

            }
            // dataTime is parsed with the current culture and rewritten as month-day
            // hour:minute:second without a year. For an empty object DataTime is still null, and
            // Convert.ToDateTime(null) gives DateTime.MinValue, which is then formatted the same
            // way.
            model.DataTime = Convert.ToDateTime(model.DataTime).ToString("MM-dd HH:mm:ss");
            return model;
        }

        public GPRSModel DescriablizeGPRSModelFromJson(string json)
        {
            return JsonConvert.DeserializeObject<GPRSModel>(json);
        }

        public EntityResult<string> DescriablizeDeviceNetCardFromJson(string json)
        {
            // The payload is a single string, read inside EntityResult.
            return JsonConvert.DeserializeObject<EntityResult<string>>(json);
        }

        public bool TryDescriablizePushLandMessage(string json, out MessagePushLand model)
        {

            try
            {
                // Same pattern as TryDescriablizeTimeDownMessage: any exception gives false and a
                // null model, while a JSON null body gives true with a null model.
                model = JsonConvert.DeserializeObject<MessagePushLand>(json);
                return true;
            }
            catch
            {
            }
            model = null;
            return false;

        }

        public PageResult<LinkageBrif> DescriablizeArrayLinkageBrifFromJson(string json)
        {
            // Reads LinkageBrif entries as a page, although the name says array.
            return JsonConvert.DeserializeObject<PageResult<LinkageBrif>>(json);
        }

        public EntityResult<Link> DescriablizeLinkByIdFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<Link>>(json);
        }

        public ArrayResult<Iiot.Api.Models.PointEx> DescriablizePointExFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.PointEx>>(json);
        }

        public EntityResult<Iiot.Api.Models.GroupWeather> DescriablizePostionFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<Iiot.Api.Models.GroupWeather>>(json);
        }

        public EntityResult<AppVersion> DescriablizeEntityAppVersionJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<AppVersion>>(json);
        }

        public CQResult123<PestImage1> DescriablizePestImage1ResultFromJson(string json)
        {
            // Reads the CQResult123 wrapper directly with PestImage1 items, unlike
            // DescriablizeEntityChongQingJson, which fills the wrapper by hand.
            return JsonConvert.DeserializeObject<CQResult123<PestImage1>>(json);
        }

        public CQResult123<PointDataModel> DescriablizeEntityChongQingJson(string json)
        {
            // An empty response object leaves entity at its defaults, and the method returns it
            // without calling DescriablizeCQ.
            var entity = new CQResult123<PointDataModel>();
            var resultDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            if (resultDic.Keys != null && resultDic.Count > 0)
            {
                // The keys code, msg and data must all be present, or the indexer throws
                // KeyNotFoundException.
                var code = resultDic["code"];
                var msg = resultDic["msg"];
                var data = resultDic["data"];
                if (code != null && code.ToString().Length > 0)
                {
                    // code is parsed from text, so a numeric 200 and a string "200" both give 200;
                    // a non-integer throws FormatException.
                    entity.code = Convert.ToInt32(code.ToString());
                }

                if (msg != null && msg.ToString().Length > 0)
                {
                    entity.msg = msg.ToString();
                }
                // data is required and must be a JSON object: its JObject text is reparsed by
                // DescriablizeCQ, which returns the display rows. A null data value throws
                // NullReferenceException on ToString.
                entity.data = DescriablizeCQ(data.ToString());
            }

            return entity;
        }

        public ArrayResult<Statistics> DescriablizeStatisticFromJson(string json)
        {
            // The statistics readers here differ only in element type: Statistics, TimeValue and
            // DayValue.
            return JsonConvert.DeserializeObject<ArrayResult<Statistics>>(json);
        }

        public ArrayResult<TimeValue> DescriablizeStatisticTimeValueFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<TimeValue>>(json);
        }

        public ArrayResult<DayValue> DescriablizeStatisticDayValueFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<DayValue>>(json);
        }
        public ArrayResult<LedRegionPoint> DescriablizeLEDRegionsPointsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<LedRegionPoint>>(json);
        }

        /// <summary>
        /// This explicit interface implementation is what callers going through IDescriablize
        /// reach, and it reads HistAlarm items. Calling the same name on the class type picks the
        /// public Alarm version above.
        /// </summary>
        PageResult<HistAlarm> IDescriablize.DescriablizePageAlarmFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<HistAlarm>>(json);
        }

        public ArrayResult<RealAlarm> DescriablizeRealTimeAlarmFromJson(string json)
        {
            // Real-time alarms come as a flat ArrayResult, not a page.
            return JsonConvert.DeserializeObject<ArrayResult<RealAlarm>>(json);
        }

        public PageResult<Iiot.Api.Models.Device> DescriablizePageDeviceChildrenFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<Iiot.Api.Models.Device>>(json);
        }

        public ArrayResult<DeviceType> DescriablizeWaterFertilizerDeviceTypeFromJson(string json)
        {
            // Same payload type as DescriablizePageResultDeviceTypeFromJson; both read
            // ArrayResult<DeviceType>.
            return JsonConvert.DeserializeObject<ArrayResult<DeviceType>>(json);
        }

        public ArrayResult<DeviceWithPoints> DescriablizeWaterFertilizerDevicePointsFromJson(string json)
        {
            // Each element carries a device together with its points, as defined by
            // DeviceWithPoints.
            return JsonConvert.DeserializeObject<ArrayResult<DeviceWithPoints>>(json);
        }

        public ArrayResult<Formula> DescriablizeWaterFertilizerFormulaFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Formula>>(json);
        }

        public ArrayResult<SFJDevicePoint> DescriablizeWaterFertilizerControlPointsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJDevicePoint>>(json);
        }

        public ArrayResult<RoundingProgram> DescriablizeWaterFertilizerRoundProgramsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<RoundingProgram>>(json);
        }

        public ArrayResult<SFJLand> DescriablizeWaterFertilizerLandsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJLand>>(json);
        }


        public ArrayResult<SFJTrigger> DescriablizeWaterFertilizerTriggersFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJTrigger>>(json);
        }

        public ArrayResult<SFJLog> DescriablizeWaterFertilizerLogsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJLog>>(json);
        }

        public ArrayResult<SFJValveStatistic> DescriablizeWaterFertilizerSFJValveStatisticFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJValveStatistic>>(json);
        }
        public ArrayResult<SFJProgramStatistic> DescriablizeWaterFertilizerSFJProgramStatisticFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJProgramStatistic>>(json);
        }


        public ArrayResult<SFJCommonProgram> DescriablizeWaterFertilizerCommonProgramsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJCommonProgram>>(json);
        }

        public ArrayResult<SFJGateway> DescriablizeWaterFertilizerSFJGatewayFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJGateway>>(json);
        }

        public EntityResult<WfmConfig> DescriablizeSFJWfmConfigFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<WfmConfig>>(json);
        }

        public ArrayResult<DataTempletBrif> DescriablizeIotDataTempateBrifFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<DataTempletBrif>>(json);
        }

        public ArrayResult<Iiot.Api.Models.Protocol> DescriablizeIotProtocolFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Iiot.Api.Models.Protocol>>(json);
        }

        public PageResult<SFJDeviceBrif> DescriablizeWaterFertilizerGatewayDeviceBrifFromJson(string json)
        {
            // Reads gateway device summaries as a page.
            return JsonConvert.DeserializeObject<PageResult<SFJDeviceBrif>>(json);
        }

        public ArrayResult<DeviceType> DescriablizePageResultDeviceTypeFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<DeviceType>>(json);
        }

        public ArrayResult<SFJAlarm> DescriablizeSFJAlarmsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJAlarm>>(json);
        }
        public ArrayResult<SFJRoundingGroup> DescriablizeSFJRoundingProgramGroupsFromJson(string json)
        {
            // Reads the same SFJRoundingGroup type that SerializeObjectStringFromRoundGroupObject
            // writes, so a group read here can be sent back unchanged.
            return JsonConvert.DeserializeObject<ArrayResult<SFJRoundingGroup>>(json);
        }
        public ArrayResult<SFJValvePoint> DescriablizeDeviceValvePointsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJValvePoint>>(json);
        }

        public EntityResult<SFJProgramRecord> DescriablizeWaterFertilizerSFJProgramRecordFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<SFJProgramRecord>>(json);
        }

        public ArrayResult<SFJGatewayBrif> DescriablizeWaterFertilizerSFJGatewayBrifFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<SFJGatewayBrif>>(json);
        }

        public T DeserializeObject<T>(string json)
        {
            // A general pass-through for any target type, with the same default settings and
            // exceptions as the typed methods above.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
