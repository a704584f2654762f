/*
 * Declares a single contract for reading the app's models out of text passed as json and writing
 * models back out as strings. Most readers take one string and return a generic wrapper such as
 * ArrayResult, PageResult, EntityResult, ALResult or CQResult123 around the model; a few return
 * the model itself, a plain List or a jagged double array. Serializers take a model, or a list or
 * array of them, and return its string form. The three Try members return a bool and hand the
 * model through an out parameter, so callers must check the bool first.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Model;
using Iiot.Timing.Models;
using System.Collections.Generic;

namespace IOTPlatform.Services
{
    public interface IDescriablize
    {
        /// <summary>
        /// Generic reader: the caller names the target type T, so any model can be read without a
        /// dedicated member here.
        /// </summary>
        T DeserializeObject<T>(string json);
        /// <summary>
        /// Returns Id4Result directly, not wrapped, holding the token fields.
        /// </summary>
        Id4Result DescriablizeTokenFromJson(string json);
        ArrayResult<VideoBrif> DescriablizeArrayVideoBFFromJson(string json);
        EntityResult<User> DescriablizeEntityUserFromJson(string json);
        ArrayResult<DeviceTypeGroup> DescriablizeDeviceTypeGroupsFromJson(string json);
        ArrayResult<DeviceBrif> DescriablizeArrayDeviceStatusFromJson(string json);
        PageResult<Trigger> DescriablizePageTriggersFromJson(string json);
        ArrayResult<RoundingTS> DescriablizeArrayRoundFromJson(string json);
        EntityResult<GroupWeather> DescriablizePostionFromJson(string json);
        ArrayResult<DevicePoint> DescriablizeDevicePointsGroupsFromJson(string json);
        /// <summary>
        /// Namespace-qualified to name the Iiot.Api.Models PointValue; its Value setter turns
        /// "True" and "False" into 开 and 关 whenever a reader assigns through it.
        /// </summary>
        PageResult<Iiot.Api.Models.PointValue> DescriablizePagePointValueFromJson(string json);
        ArrayResult<PointData6> DescriablizeArrayPoint6ResultFromJson(string hson);
        /// <summary>
        /// Each DevLinkRecord gets Color Green or Red from its Content setter when Content is 上线 or
        /// 离线.
        /// </summary>
        PageResult<DevLinkRecord> DescriablizePageDevLinkRecordValueFromJson(string json);
        ArrayResult<GroupsDeviceType> DescriablizePageResultDeviceTypeGroupsFromJson(string json);
        ArrayResult<DeviceType> DescriablizePageResultDeviceTypeFromJson(string json);
        ArrayResult<Messagees> DescriablizeMessageesHistGroupsFromJson(string json);
        PageResult<Device> DescriablizePageDeviceChildrenFromJson(string json);
        ArrayResult<Device> DescriablizeDeviceTypesFromJson(string json);
        /// <summary>
        /// TzDeviceEx and TzGatewayEx are the detail types declared beside TzSetting; the net card
        /// reader below returns a bare string inside EntityResult.
        /// </summary>
        EntityResult<TzDeviceEx> DescriablizeTZDeviceFromJson(string json);
        EntityResult<TzGatewayEx> DescriablizeDevicegatewayFromJson(string json);
        EntityResult<string> DescriablizeDeviceNetCardFromJson(string json);
        ArrayResult<DeviceType> DescriablizeWaterFertilizerDeviceTypeFromJson(string json);
        ArrayResult<DataTempletBrif> DescriablizeIotDataTempateBrifFromJson(string json);
        ArrayResult<Protocol> DescriablizeIotProtocolFromJson(string json);
        /// <summary>
        /// Formula pairs with SerializeObjectStringFromFormulaObject for writing.
        /// </summary>
        ArrayResult<Formula> DescriablizeWaterFertilizerFormulaFromJson(string json);
        ArrayResult<SFJDevicePoint> DescriablizeWaterFertilizerControlPointsFromJson(string json);
        /// <summary>
        /// SFJLand, SFJGateway and SFJTrigger each have a matching serializer further down.
        /// </summary>
        ArrayResult<SFJLand> DescriablizeWaterFertilizerLandsFromJson(string json);
        ArrayResult<SFJTrigger> DescriablizeWaterFertilizerTriggersFromJson(string json);
        ArrayResult<SFJLog> DescriablizeWaterFertilizerLogsFromJson(string json);
        ArrayResult<SFJValveStatistic> DescriablizeWaterFertilizerSFJValveStatisticFromJson(string json);
        ArrayResult<SFJProgramStatistic> DescriablizeWaterFertilizerSFJProgramStatisticFromJson(string json);
        EntityResult<SFJProgramRecord> DescriablizeWaterFertilizerSFJProgramRecordFromJson(string json);
        ArrayResult<SFJGateway> DescriablizeWaterFertilizerSFJGatewayFromJson(string json);
        ArrayResult<SFJGatewayBrif> DescriablizeWaterFertilizerSFJGatewayBrifFromJson(string json);
        /// <summary>
        /// SFJCommonProgram and RoundingProgram each have a serializer below for the write
        /// direction.
        /// </summary>
        ArrayResult<SFJCommonProgram> DescriablizeWaterFertilizerCommonProgramsFromJson(string json);
        ArrayResult<RoundingProgram> DescriablizeWaterFertilizerRoundProgramsFromJson(string json);
        ArrayResult<DeviceWithPoints> DescriablizeWaterFertilizerDevicePointsFromJson(string json);
        ArrayResult<SFJValvePoint> DescriablizeDeviceValvePointsFromJson(string json);
        /// <summary>
        /// Paged SFJDeviceBrif results, unlike the other water-fertilizer readers, which return
        /// ArrayResult or EntityResult.
        /// </summary>
        PageResult<SFJDeviceBrif> DescriablizeWaterFertilizerGatewayDeviceBrifFromJson(string json);

        /// <summary>
        /// Both video readers return their model bare, with no result wrapper.
        /// </summary>
        VideoInit DescriablizeVideoInitUPJson(string json);
        VideoToken DescriablizeVideoTokenUPJson(string json);

        PageResult<TimingPlanDate> DescriablizeTimingPlanGroupsFromJson(string json);
        /// <summary>
        /// The same TimingPlanDate type is read two ways: paged from one text, single entity from
        /// another.
        /// </summary>
        EntityResult<TimingPlanDate> DescriablizeEntityResultTimingPlanGroupsFromJson(string json);
        ArrayResult<Operation> DescriablizeTimingOperationsGroupsFromJson(string json);
        ArrayResult<TimingPoint> DescriablizeTimingPlanPointsGroupsFromJson(string json);
        /// <summary>
        /// Returns plain int elements; the next member returns Integer model objects instead.
        /// </summary>
        ArrayResult<int> DescriablizeTimingFrepointsGroupsFromJson(string json);
        ArrayResult<Integer> DescriablizeTimingModifyFrepointsGroupsFromJson(string json);
        PageResult<HistAlarm> DescriablizePageAlarmFromJson(string json);
        ArrayResult<RealAlarm> DescriablizeRealTimeAlarmFromJson(string json);
        EntityResult<Video> DescriablizeEntityVideoFromJson(string json);
        /// <summary>
        /// IotPoint elements keep Unit empty, not null, when the text has no Unit field.
        /// </summary>
        ArrayResult<IotPoint> DescriablizeArrayPointFromJson(string json);
        /// <summary>
        /// GaodeMapLocationResult is a separate wrapper, parameterised by RegeocodeModel.
        /// </summary>
        GaodeMapLocationResult<RegeocodeModel> DescriablizeGaoDeMapLocalModelFromJson(string json);
        EntityResult<DeviceGroup> DescriablizeEntityDeviceGroupFromJson(string json);

        PageResult<TimingPrograms> DescriablizeTimingProgramGroupsFromJson(string json);
        EntityResult<TimingPrograms> DescriablizeEntityTimingProgramGroupFromJson(string json);
        ArrayResult<TimingItem> DescriablizeArrayTimingItemsFromJson(string json);

        PageResult<Round> DescriablizeRoundPlansGroupsFromJson(string json);
        EntityResult<Round> DescriablizeRoundInitGroupsFromJson(string json);
        ArrayResult<RoundGroups> DescriablizeArrayResultRoundGroupsFromJson(string json);
        ArrayResult<RoundPoints> DescriablizeRoundPointsGroupsFromJson(string json);

        PageResult<LEDValue> DescriablizeLEDPageGroupsFromJson(string json);
        EntityResult<LEDValue> DescriablizeLEDEntityGroupsFromJson(string json);
        ArrayResult<LedRegionPoint> DescriablizeLEDRegionsPointsFromJson(string json);
        EntityResult<Device> DescriablizeEntityDeviceFromJson(string json);
        /// <summary>
        /// Returns the non-generic Result type, with no model type argument.
        /// </summary>
        Result DescriablizeModifyResultFromJson(string json);
        EntityResult<Land> DescriablizeEntityLandJson(string json);
        EntityResult<AppVersion> DescriablizeEntityAppVersionJson(string json);
        EntityResult<DeviceBrif> DescriablizePostAddDevicesResultFromJson(string json);

        /// <summary>
        /// Serializers are mixed in with readers; this one and
        /// SerializePostOperationsObjectStringFromObject both take PostOperations.
        /// </summary>
        string SerializeObjectPostOperation(PostOperations model);
        string SerializeObjectAckAlarm(AckAlarm model);

        ImageFileModel DescriablizeFileImageFromJson(string json);

        /// <summary>
        /// Each element of the wrapper is itself a PointValue array, so results nest two levels
        /// deep.
        /// </summary>
        ArrayResult<Iiot.Api.Models.PointValue[]> DescriablizeArrayPointValuesResultFromJson(string json);
        ResultTypr DeserializeResultTyprFromJson(string json);

        /// <summary>
        /// The MessageType argument is passed with the text; read model only when this returns
        /// true.
        /// </summary>
        bool TryDescriablizePointMessage(string json, ComConstants.MessageType type, out MessagePushModel model);
        MessagePushAlarm DescriablizeMessageCenterResultFromJson(string json);
        /// <summary>
        /// Same Try pattern without a type argument; applies to the next member too.
        /// </summary>
        bool TryDescriablizeTimeDownMessage(string json, out MessagePushTimeDown model);
        bool TryDescriablizePushLandMessage(string json, out MessagePushLand model);

        /// <summary>
        /// Four ALResult readers, each with a different payload type: ALDate and three array
        /// variants.
        /// </summary>
        ALResult<ALDate> DescriablizeALResultFromJson(string json);
        ALResult<ArrayALDate> Descriablize15DaysResultFromJson(string json);
        ALResult<ArraySFCALDate> DescriablizeShortResultFromJson(string json);
        ALResult<ArrayAlertALDate> DescriablizeAlertResultFromJson(string json);
        /// <summary>
        /// Takes content rather than json or a model and returns only a bool.
        /// </summary>
        bool Speech(string content);

        /// <summary>
        /// Returns a plain List with no wrapper; the single-image reader below returns one bare
        /// PestImage.
        /// </summary>
        List<PestImage> DescriablizePestImageResultFromJson(string json);

        /// <summary>
        /// CQResult123 wraps these two payloads instead of the ArrayResult family.
        /// </summary>
        CQResult123<PointDataModel> DescriablizeEntityChongQingJson(string json);
        CQResult123<PestImage1> DescriablizePestImage1ResultFromJson(string json);
        PestImage DescriablizeSinglePestImageFromJson(string json);

        GPRSModel DescriablizeGPRSModelFromJson(string json);

        /// <summary>
        /// Through SerializeObjectStringFromSFJTriggerObject, each member turns a model into a
        /// string, the reverse of the readers.
        /// </summary>
        string SerializeObjectStringFromQueryPointsParamsObject(QueryPointsParams pointsParams);
        string SerializeObjectStringFromPostPointsObject(List<PostPoints> points);
        string SerializeObjectStringFromPostLedPointsObject(PostLEDPoint point);
        string SerializeObjectStringFromGPRSObject(GPRSSendJson model);
        string SerializePostOperationsObjectStringFromObject(PostOperations model);

        string SerializeObjectStringFromFormulaObject(Formula formula);
        string SerializeObjectStringFromRoundGroupObject(SFJRoundingGroup sFJRoundingGroup);
        string SerializeObjectStringFromSFJWfmConfigObject(WfmConfig config);
        string SerializeObjectStringFromRoundProgramObject(RoundingProgram program);
        string SerializeObjectStringFromCommonProgramObject(SFJCommonProgram program);
        string SerializeObjectStringFromSFJLandObject(SFJLand sFJLand);
        string SerializeObjectStringFromSFJGatewayObject(SFJGateway sFJGateway);
        string SerializeObjectStringFromSFJGatewayDeviceObject(SFJDeviceInput sfjDevice);
        string SerializeObjectStringFromSFJValvePointObject(SFJValvePointInput sfjDevice);
        string SerializeObjectStringFromSFJTriggerObject(SFJTrigger sFJTrigger);

        VersionModel DescriablizeVersionFromJson(string json);
        ArrayResult<Land> DescriablizeArrayLandsInfoFromJson(string json);

        PageResult<LinkageBrif> DescriablizeArrayLinkageBrifFromJson(string json);
        EntityResult<Link> DescriablizeLinkByIdFromJson(string json);
        /// <summary>
        /// Returns a jagged array of doubles built from the regins text instead of a result
        /// wrapper.
        /// </summary>
        double [][] DescriablizeRegion(string regins);
        /// <summary>
        /// PointEx rows carry the owning device's fields beside each point's own.
        /// </summary>
        ArrayResult<PointEx> DescriablizePointExFromJson(string json);
        /// <summary>
        /// Link and LinkPoint[] serializers sit among readers; the second takes a whole array at
        /// once.
        /// </summary>
        string SerializeObjectPostLinkagesObject(Link model);
        string SerializeObjectPostLinkPointsObject(LinkPoint[] points);

        ArrayResult<Statistics> DescriablizeStatisticFromJson(string json);
        ArrayResult<TimeValue> DescriablizeStatisticTimeValueFromJson(string json);
        ArrayResult<DayValue> DescriablizeStatisticDayValueFromJson(string json);

        /// <summary>
        /// WfmConfig is read here and written by SerializeObjectStringFromSFJWfmConfigObject, so
        /// both must agree on field names.
        /// </summary>
        EntityResult<WfmConfig> DescriablizeSFJWfmConfigFromJson(string json);
        ArrayResult<SFJAlarm> DescriablizeSFJAlarmsFromJson(string json);
        /// <summary>
        /// SFJRoundingGroup also pairs with SerializeObjectStringFromRoundGroupObject for the write
        /// direction.
        /// </summary>
        ArrayResult<SFJRoundingGroup> DescriablizeSFJRoundingProgramGroupsFromJson(string json);
    }
}
