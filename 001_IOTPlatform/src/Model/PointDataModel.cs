/*
 * Holds one data point for a bound view and turns its raw value string into display state. Setting
 * Name picks an icon through GetToileImage. Setting Value then reads SignalType and the stored
 * name to derive BooleanValue, the BooleanLamp text, a motor or mode icon, and, for 风向, replaces
 * the stored value with a compass label from WeathValue. Because Value's branches read m_Name and
 * SignalType, assign those two before Value. Setting Name again afterwards overwrites any icon
 * Value chose. FullValue, FullValue2 and FullValue3 are rebuilt from the stored values and units
 * on every read.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace IOTPlatform.Model
{
    public class PointDataModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        public int OpenSpan { get; set; }

        private string m_value;
        private string m_unit;
        /// <summary>
        /// Holds the last wind direction label computed by WeathValue; FullValue does not read it.
        /// It stays empty until an integer angle has been parsed.
        /// </summary>
        private string m_FullValue = string.Empty;
        private bool m_isVisible = false;

        /// <summary>
        /// Holds the second reading's value and unit. Both are write-only through Value2 and Unit2
        /// and are read back only through FullValue2 and FullValue3.
        /// </summary>
        private string m_value2;
        private string m_unit2;
        private bool m_booleanValue = false;
        private string m_Name;
        private bool m_switching1 = false;
        private bool m_switching2 = false;

        private string m_UpdateTime = string.Empty;


        private string m_image;

        /// <summary>
        /// Holds the icon file name. It is assigned from Name through GetToileImage and, for the
        /// motor and 运行模式 points, from Value's setter.
        /// </summary>
        public string Image
        {
            get { return m_image; }
            set
            {
                m_image = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
            }
        }

        public bool BLineShow { get; set; }

        /// <summary>
        /// Read by Value's setter: 0 makes it parse the value as an integer on/off flag, and any
        /// other type skips that step.
        /// </summary>
        public int SignalType { get; set; }

        public int DataType { get; set; }
        /// <summary>
        /// 设备类型 信号灯，控制面板
        /// </summary>
        public string DeviceType { get; set; }

        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Set by BooleanValue's setter to online.png or offline.png.
        /// </summary>
        public string ImageColor { get; set; }

        private string m_boolLamp;
        /// <summary>
        /// 读写模式
        /// </summary>
        public int RwMode { get; set; }
        /// <summary>
        /// 工况记录
        /// </summary>
        public int Store { get; set; }
        /// <summary>
        /// 顺序
        /// </summary>
        public int OrderNo { get; set; }
        /// <summary>
        /// Holds status text set by Value for the lamp, rain, tilt, signal, motor and mode points.
        /// For other names it keeps whatever it held before.
        /// </summary>
        public string BooleanLamp
        {
            get => m_boolLamp;
            set
            {
                m_boolLamp = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
            }
        }

        private Color m_valueColor;

        public Color ValueColor
        {
            get
            {
                // A stored colour whose red channel is 0 is replaced on read by the green #23ac38.
                // Any other stored colour is returned as is.
                if (m_valueColor.R == 0)
                {
                    return Color.FromHex("#23ac38");
                }
                else
                {
                    return m_valueColor;
                }
            }
            set
            {
                m_valueColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueColor"));
            }
        }

        /// <summary>
        /// Plain flag that, unlike most properties here, raises no PropertyChanged.
        /// </summary>
        public bool IsVisible { get => m_isVisible; set => m_isVisible = value; }

        #region 分开开关

        public bool Switching1 { get => m_switching1; set { m_switching1 = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching1")); } }

        public bool Switching2 { get => m_switching2; set { m_switching2 = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching2")); } } 

        #endregion

        /// <summary>
        /// Setting the name also replaces Image with whatever GetToileImage returns, which may be
        /// an empty string. No event is raised for Name itself, only the one from Image's setter.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                this.Image = GetToileImage(m_Name);
            }
        }

        /// <summary>
        /// Maps a point name to an icon file. Exact names are checked first; only if none matches
        /// does a substring test run, 温度 before 湿度, so a name containing both gets wendu.png. Any
        /// other name gives an empty string. A null name matches no case and then reaches
        /// name.Contains, which throws NullReferenceException.
        /// </summary>
        private string GetToileImage(string name)
        {
            string img = "";
            switch (name)
            {
                case "PM2.5":
                    img = "pm25.png";
                    break;
                case "ENH3":
                    img = "anqi.png";
                    break;
                case "EH2S":
                    img = "h2s.png";
                    break;
                case "异味数据":
                    img = "yiwei.png";
                    break;
                case "风速":
                    img = "winds.png";
                    break;
                case "风向":
                    img = "windX.png";
                    break;
                case "降雨量":
                    img = "rainfall.png";
                    break;
                case "太阳辐射":
                    img = "radiation.png";
                    break;
                case "大气压力":
                    img = "pgh.png";
                    break;
                case "光照":
                    img = "Lux.png";
                    break;
                case "CO2浓度":
                    img = "co.png";
                    break;
                case "当天虫数":
                    img = "killlamp_day.png";
                    break;
                case "累计虫数":
                    img = "killlamp_count.png";
                    break;
                case "开启时长":
                    img = "killlamp_time.png";
                    break;
                case "信号强度":
                    img = "killlamp_sign.png";
                    break;
                case "是否下雨":
                    img = "killlamp_rain.png";
                    break;
                case "是否倾倒":
                    img = "killlamp_dao.png";
                    break;
                case "电池电压":
                    img = "killlamp_power.png";
                    break;
                case "太阳能板电压":
                    img = "killlamp_sunny.png";
                    break;
                case "设备温度":
                    img = "killlamp_temp.png";
                    break;
                case "启动水位":
                    img = "bz_open_level.png";
                    break;
                case "停止水位":
                    img = "bz_close_level.png";
                    break;
                case "当前水位":
                    img = "bz_now_level.png";
                    break;
                case "电源电压":
                    img = "bz_voltage.png";
                    break;
                case "照度":
                    img = "cq_liangdu.png";
                    break;
                case "虫仓号":
                    img = "cq_chongcanghao.png";
                    break;
                case "下虫仓":
                    img = "cq_xiachongcang.png";
                    break;
                case "上虫仓":
                    img = "cq_shangchongcang.png";
                    break;
                case "当前电机":
                    img = "cq_dangqiandianji.png";
                    break;
                case "电机方向":
                    img = "cq_dianjifangxiang.png";
                    break;
                case "加热":
                    img = "cq_jiare.png";
                    break;
                case "诱虫灯":
                    img = "cq_youchongdeng.png";
                    break;
                case "补光灯":
                    img = "cq_buguangdengBGD.png";
                    break;
                case "屏幕电源":
                    img = "cq_cq_pingmudianyuan.png";
                    break;
                case "振动":
                    img = "cq_zhendong.png";
                    break;
                case "传送带":
                    img = "cq_chuansongdai.png";
                    break;

            }
            if (img.Length > 0)
                return img;

            // Fallback example: "土壤温度" matches no exact case, contains 温度 and returns wendu.png,
            // and "空气湿度" returns shidu.png.
            if (name.Contains("温度"))
            {
                img = "wendu.png";
            }
            else if (name.Contains("湿度"))
            {
                img = "shidu.png";
            }
            return img;
        }

        #region 
        /// <summary>
        /// The setter stores the raw string, derives BooleanValue, runs the name-specific branches
        /// that read BooleanValue or the raw text, and finally raises Value, BooleanValue and
        /// FullValue. Name and SignalType must already be set, because every branch reads them.
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                // For SignalType 0, a non-empty value is parsed as an integer and any non-zero
                // number becomes true: "1" or "5" give true and "0" gives false. Convert.ToInt32
                // throws FormatException for text such as "1.5" or "on". Null or empty text skips
                // this step and keeps the previous BooleanValue.
                if (this.SignalType == 0)
                {
                    if (!string.IsNullOrEmpty(m_value))
                    {
                        if (m_value != "0")
                        {
                            BooleanValue = Convert.ToBoolean(Convert.ToInt32(m_value));
                        }
                        else
                        {
                            BooleanValue = Convert.ToBoolean(Convert.ToInt32(m_value));
                        }
                    }
                }
                // 开灯 points recompute BooleanValue regardless of SignalType and show 开 or 关. A
                // null value converts to 0 here and so shows 关.
                if ("开灯".Equals(this.m_Name))
                {
                    BooleanValue = Convert.ToBoolean(Convert.ToInt32(m_value));
                    if (BooleanValue)
                    {
                        BooleanLamp = "开";
                    }
                    else
                    {
                        BooleanLamp = "关";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }
                // Rain and tilt points do not parse the value themselves. They show 是 or 否 from
                // BooleanValue as the SignalType 0 step left it, which is the previous state if
                // that step did not run.
                if (this.m_Name?.Contains("下雨") == true)
                {
                    if (BooleanValue)
                    {
                        BooleanLamp = "是";
                    }
                    else
                    {
                        BooleanLamp = "否";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }
                if (this.m_Name?.Contains("倾倒") == true)
                {
                    if (BooleanValue)
                    {
                        BooleanLamp = "是";
                    }
                    else
                    {
                        BooleanLamp = "否";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }
                // Signal points round the value to the nearest integer and compare it with -100.
                // "-99.4" becomes -99 and shows 强, while "-99.6" becomes -100 and shows 弱, because
                // the test is strictly greater than.
                if (this.m_Name?.Contains("信号") == true)
                {
                    if (Convert.ToInt32(Convert.ToDouble(m_value)) > -100)
                    {
                        BooleanLamp = "强";
                    }
                    else
                    {
                        BooleanLamp = "弱";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }

                // Motor and 运行模式 points recompute BooleanValue and also swap Image, overriding the
                // icon the Name setter chose. Both use bz_auto_open.png and bz_stop_handle.png and
                // differ only in the lamp text.
                if ("1号电机".Equals(this.m_Name) || "2号电机".Equals(this.m_Name))
                {
                    BooleanValue = Convert.ToBoolean(Convert.ToInt32(m_value));
                    if (BooleanValue)
                    {
                        this.BooleanLamp = "运行";
                        this.Image = "bz_auto_open.png";
                    }
                    else
                    {
                        this.BooleanLamp = "停止";
                        this.Image = "bz_stop_handle.png";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }
                else if ("运行模式".Equals(this.m_Name))
                {
                    BooleanValue = Convert.ToBoolean(Convert.ToInt32(m_value));
                    if (BooleanValue)
                    {
                        this.BooleanLamp = "自动";
                        this.Image = "bz_auto_open.png";
                    }
                    else
                    {
                        this.BooleanLamp = "手动";
                        this.Image = "bz_stop_handle.png";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }

                // For 风向, the stored raw degrees are replaced by a compass label. WeathValue
                // parses Value, which still returns the raw number at this point, so "200" becomes
                // 北风, and FullValue then shows that label plus the unit. From then on the getter
                // returns the label, not the number.
                if (this.m_Name == "风向")
                {
                    this.m_value = this.WeathValue;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullValue"));
            }
        } 
        #endregion

        #region
        /// <summary>
        /// Raises no event, so a view sees a new unit in FullValue only when Value's setter next
        /// raises FullValue or the view rereads it.
        /// </summary>
        public string Unit
        {
            get { return m_unit; }
            set { m_unit = value; }
        }
        #endregion

        #region 修改
        public string UpdateTime
        {
            get { return m_UpdateTime; }
            set { m_UpdateTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime")); }
        } 
        #endregion

        #region
        /// <summary>
        /// Setting it also picks ImageColor: online.png for true and offline.png for false.
        /// ImageColor is an auto-property, so no event is raised for it.
        /// </summary>
        public bool BooleanValue
        {
            get => m_booleanValue;
            set
            {
                m_booleanValue = value;
                ImageColor = m_booleanValue ? "online.png" : "offline.png";
            }
        } 
        #endregion

        #region 风向换算
        /// <summary>
        /// Maps an integer angle in Value to one of eight 45-degree sectors centred on 0, 45 and so
        /// on up to 315. Below 22.5 or above 337.5, including negative or over-360 numbers, gives
        /// 南风. For example, 90 lies in [67.5, 112.5) and gives 西风, and 337 gives 东南风. If Value is
        /// not an integer, such as "90.5" or a label from an earlier conversion, the last computed
        /// label is returned, or an empty string if there is none.
        /// </summary>
        public string WeathValue
        {
            get
            {
                if (int.TryParse(this.Value, out int result))
                {
                    if ((result < 22.5) || (result > 337.5))
                    {
                        m_FullValue = "南风";
                    }
                    else if ((result >= 22.5) && (result < 67.5))
                    {
                        m_FullValue = "西南风";
                    }
                    else if ((result >= 67.5) && (result < 112.5))
                    {
                        m_FullValue = "西风";
                    }
                    else if ((result >= 112.5) && (result < 157.5))
                    {
                        m_FullValue = "西北风";
                    }
                    else if ((result >= 157.5) && (result < 202.5))
                    {
                        m_FullValue = "北风";
                    }
                    else if ((result >= 202.5) && (result < 247.5))
                    {
                        m_FullValue = "东北风";
                    }
                    else if ((result >= 247.5) && (result < 292.5))
                    {
                        m_FullValue = "东风";
                    }
                    else if ((result >= 292.5) && (result < 337.5))
                    {
                        m_FullValue = "东南风";
                    }
                }
                return m_FullValue;
            }
        } 
        #endregion

        /// <summary>
        /// Concatenates the stored value and unit on each read, so "25" and "℃" give "25℃". A null
        /// part adds nothing, since C# concatenation treats null as empty.
        /// </summary>
        public string FullValue
        {
            get
            {
                return (this.m_value + this.m_unit);
            }
        }

        #region 点号2，为pH土壤
        /// <summary>
        /// Write-only: the value is read back only through FullValue2 and FullValue3, and setting
        /// it raises no PropertyChanged.
        /// </summary>
        public string Value2
        {
            set
            {
                m_value2 = value;
            }
        }
        public string Unit2
        {
            set
            {
                m_unit2 = value;
            }
        }
        public string PointName2 { get; set; }

        public string FullValue2
        {
            get
            {
                return (this.m_value2 + this.m_unit2);
            }
        }

        /// <summary>
        /// Joins both readings with a slash, so "25℃" and "6.8" give "25℃/6.8". With no second
        /// reading the result ends in a bare "/".
        /// </summary>
        public string FullValue3
        {
            get
            {
                return (this.FullValue + "/" + FullValue2);
            }
        } 
        #endregion

        #region 变色龙风向
        /// <summary>
        /// Returns the first two characters of Name when it has at least two, so "大气压力" gives "大气";
        /// shorter names are returned whole. Name must be set, since a null Name makes Name.Length
        /// throw.
        /// </summary>
        public string PointName3
        {
            get
            {
                if (this.Name.Length > 1)
                {
                    return this.Name.Substring(0, 2);
                }
                return this.Name;
            }
        }
        #endregion

        #region 探针使用点
        /// <summary>
        /// Holds other points by reference. This class reads none of them and does not forward
        /// their change events.
        /// </summary>
        public PointDataModel PointA { get; set; }

        public PointDataModel PointB { get; set; }

        public PointDataModel PointC { get; set; }
        #endregion
    }
}
