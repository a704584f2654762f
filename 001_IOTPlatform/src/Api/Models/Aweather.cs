/*
 * Weather data models. ALDate pairs a City with the current ConditionValue. ArrayALDate carries an
 * array of FifteenForecast days, ArraySFCALDate wraps one Sfc precipitation result whose percent
 * array holds Percent entries, and ArrayAlertALDate holds Alert items. Nearly every member is a
 * plain property filled from outside. FifteenForecast is the one type with logic: assigning
 * PredictDate also fills Weekdays and MonthDate, so those two are derived and are overwritten each
 * time PredictDate is set again.
 */
using System;

namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 数据模型 15日预报
    /// </summary>
    public class FifteenForecast
    {
        /// <summary>
        /// Indexes the name array by (int)DayOfWeek, which runs from 0 for Sunday to 6 for
        /// Saturday. The array must keep this Sunday-first order and exactly seven entries.
        /// </summary>
        public string CaculateWeekDay(DateTime dtNow)
        {
            string[] listName = { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };

            return listName[(int)dtNow.DayOfWeek];
        }
        public string ConditionDay { get; set; }

        public int ConditionIdDay { get; set; }

        public int ConditionIdNight { get; set; }

        public string ConditionNight { get; set; }

        public int Humidity { get; set; }

        public string Moonphase { get; set; }

        public string Moonrise { get; set; }

        public string Moonset { get; set; }

        /// <summary>
        /// Starts as an empty string, so PredictDate reads as empty until it is set. Weekdays and
        /// MonthDate stay null until then.
        /// </summary>
        private string m_predictDate = string.Empty;

        /// <summary>
        /// 预报日期
        /// </summary>
        public string PredictDate
        {
            get
            {
                return m_predictDate;
            }
            set
            {
                // The raw string is stored before any parsing, so PredictDate keeps the new value
                // even if the conversion on the next line throws.
                m_predictDate = value;
                // Convert.ToDateTime throws on a string it cannot parse, including an empty one,
                // and then Weekdays and MonthDate keep their old values. A null string does not
                // throw; it converts to DateTime.MinValue.
                Weekdays = CaculateWeekDay(Convert.ToDateTime(m_predictDate));
                DateTime dt;
                // TryParse parses the string a second time to build the display text. A null value
                // fails and gives "01-01", while a parsable yyyy-MM-dd string gives its month and
                // day, zero-padded, in MM-dd form.
                MonthDate = DateTime.TryParse(m_predictDate, out dt) ? dt.ToString("MM-dd") : "01-01";
            }
        }

        /// <summary>
        /// 月日显示
        /// </summary>
        public string MonthDate { get; set; }

        /// <summary>
        /// 星期
        /// </summary>
        public string Weekdays { get; set; }

        public string Sunrise { get; set; }

        public string Sunset { get; set; }

        /// <summary>
        /// 白天气温
        /// </summary>
        public string TempDay { get; set; }

        /// <summary>
        /// 晚上气温
        /// </summary>
        public string TempNight { get; set; }

        public string Updatetime { get; set; }

        public string WindDegreesDay { get; set; }

        public string WindDegreesNight { get; set; }

        public string WindDirDay { get; set; }

        public string WindDirNight { get; set; }

        public string WindLevelDay { get; set; }

        public string WindSpeedDay { get; set; }

        public string WindLevelNight { get; set; }

        public string WindSpeedNight { get; set; }

        public string Local_image { get; set; }
    }

    /// <summary>
    /// 数据模型 天气
    /// </summary>
    public class ConditionValue
    {
        public string Condition { get; set; }

        public int ConditionId { get; set; }

        public int Humidity { get; set; }

        private int m_icon;

        /// <summary>
        /// Only stores and returns m_icon with no side effect. IconString is a separate property
        /// and is never derived from this value.
        /// </summary>
        public int Icon
        {
            get
            {
                return m_icon;
            }
            set
            {
                m_icon = value;
            }
        }

        /// <summary>
        /// 图片字符串
        /// </summary>
        public string IconString { get; set; }

        /// <summary>
        /// Pressure, RealFeel, Temp, Uvi and Vis are ints with no unit conversion here; they hold
        /// whatever the filler assigns.
        /// </summary>
        public int Pressure { get; set; }

        public int RealFeel { get; set; }

        /// <summary>
        /// 日出时间
        /// </summary>
        public string SunRise { get; set; }

        /// <summary>
        /// 日落时间
        /// </summary>
        public string SunSet { get; set; }

        public int Temp { get; set; }
        /// <summary>
        /// 小贴士
        /// </summary>
        public string Tips { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { get; set; }
        /// <summary>
        /// 紫外线
        /// </summary>
        public int Uvi { get; set; }

        public int Vis { get; set; }
        /// <summary>
        /// 风向
        /// </summary>
        public int WindDegrees { get; set; }


        public string WindDir { get; set; }

        /// <summary>
        /// 风力
        /// </summary>
        public int WindLevel { get; set; }

        /// <summary>
        /// 风速
        /// </summary>
        public double WindSpeed { get; set; }
    }
    /// <summary>
    /// 数据模型 城市
    /// </summary>
    public class City
    {
        /// <summary>
        /// 城市ID
        /// </summary>
        public int CityId { get; set; }

        /// <summary>
        /// 国家
        /// </summary>
        public string Counname { get; set; }

        /// <summary>
        /// 当地时区
        /// </summary>
        public string Ianatimezone { get; set; }

        /// <summary>
        /// 城市名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 省份名
        /// </summary>
        public string Pname { get; set; }

        public string Secondaryname { get; set; }

        public string Timezone { get; set; }
    }

    /// <summary>
    /// 数据渠道
    /// </summary>
    public class Rc
    {
        public int C { get; set; }

        public string P { get; set; }
    }

    /// <summary>
    /// 数据模型 指数
    /// </summary>
    public class ALDate
    {
        /// <summary>
        /// City and condition are independent references; either can be null if the source omits
        /// it, and no member of ALDate reads them.
        /// </summary>
        public City city { get; set; }

        public ConditionValue condition { get; set; }
    }


    /// <summary>
    /// 数据模型 15日预报
    /// </summary>
    public class ArrayALDate
    {
        /// <summary>
        /// Each entry's PredictDate setter runs as the entry is filled, so Weekdays and MonthDate
        /// are populated per day without a separate pass.
        /// </summary>
        public FifteenForecast[] forecast { get; set; }

    }

    /// <summary>
    /// 数据模型 精准降水预报
    /// </summary>
    public class ArraySFCALDate
    {
        public Sfc sfc { get; set; }

    }

    /// <summary>
    /// 精准预报数据返回
    /// </summary>
    public class Sfc
    {
        /// <summary>
        /// 下方Banner文字
        /// </summary>
        public string Banner { get; set; }

        /// <summary>
        /// 确认降水
        /// </summary>
        public ConfirmIcon Confirmicon { get; set; }

        /// <summary>
        /// 是否订正
        /// </summary>
        public int IsCorrect { get; set; }

        /// <summary>
        /// 是否反馈  0表示没反馈，1表示反馈
        /// </summary>
        public int IsFeedback { get; set; }

        /// <summary>
        /// 温馨将提示
        /// </summary>
        public string Notice { get; set; }

        /// <summary>
        /// Lower-case array of Percent entries. It is unrelated to the double property of the same
        /// name inside Percent.
        /// </summary>
        public Percent[] percent { get; set; }

        /// <summary>
        /// 是否降水  1：表示有雨。倒计时0:表示有雨
        /// </summary>
        public int Rain { get; set; }

        /// <summary>
        /// 降雨倒计时（0则表示正在下雨）
        /// </summary>
        public int RainLastTime { get; set; }

        /// <summary>
        /// 0表示无雨，1表示有雨
        /// </summary>
        public int SfCondition { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public long Timestamp { get; set; }
    }

    /// <summary>
    /// 精准时引报
    /// </summary>
    public class Percent
    {
        /// <summary>
        ///  提示文字
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// 降雨图标
        /// </summary>
        public int Icon { get; set; }

        /// <summary>
        /// 降水百分比
        /// </summary>
        public double percent { get; set; }

        private string m_time = string.Empty;

        /// <summary>
        /// Plain wrapper over m_time, which starts as an empty string rather than null; Image is
        /// not derived from it.
        /// </summary>
        public string Time
        {
            get
            {
                return m_time;
            }
            set
            {
                m_time = value;
            }
        }

        public string Image { get; set; }

    }

    /// <summary>
    /// 降水图标
    /// </summary>
    public class ConfirmIcon
    {
        /// <summary>
        /// The three members are independent plain properties; no code here maps the icon number to
        /// its description.
        /// </summary>
        public int ComfirmIcon { get; set; }

        public string ComfirmIconDesc { get; set; }

        public int IsConfirm { get; set; }
    }

    /// <summary>
    /// 预警
    /// </summary>
    public class Alert
    {
        /// <summary>
        /// 预警内容
        /// </summary>
        public string Content { get; set; }

        public int Infoid { get; set; }

        public string Level { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        public string Pub_time { get; set; }

        public string Title { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// 返回预警
    /// </summary>
    public class ArrayAlertALDate
    {
        /// <summary>
        /// Alerts is null until assigned, so callers iterating it must handle a missing array.
        /// </summary>
        public Alert[] Alerts { get; set; }
    }
}
