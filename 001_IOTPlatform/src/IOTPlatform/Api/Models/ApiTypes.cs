/*
 * Holds the data models that platform responses are mapped onto: alarm records, messages, company
 * and weather-key settings, devices in full and brief form, and device points with their latest
 * value. It also holds two tree types, one for device groups and one for device-type groups. Most
 * members are plain properties. A few setters derive extra state, such as a bool flag from a
 * message status or a replaced device-type label. Both tree types offer a constructor that
 * rebuilds a whole child hierarchy recursively from an existing array of nodes, creating new node
 * objects at every level.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;

namespace Iiot.Api.Models
{
    //报警记录结果
    public class Alarm
    {
        /// <summary>
        /// Acknowledgement and resume state travel as bools plus strings for time, name and
        /// content. All times are kept as strings, not parsed dates.
        /// </summary>
        public long Id { get; set; }
        public string AlmValue { get; set; }
        public Boolean IsAck { get; set; }
        public string AckContent { get; set; }
        public string AckTime { get; set; }
        public string AckName { get; set; }
        public string AlmTime { get; set; }
        public string AlmContent { get; set; }
        public Boolean IsRsm { get; set; }
        public String RsmTime { get; set; }

        public int PointId { get; set; }

        public string PointName { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// Message record whose Content starts as an empty string rather than null.
    /// </summary>
    public class Messagees
    {
        public string Name { get; set; }
        private string m_content = string.Empty;
        public string Content { get => m_content; set => m_content = value; }
        public int Status { get; set; }
        public int DeviceId { get; set; }
        public string CreatedTime { get; set; }
        public string Color { get; set; }
    }

    public class MessageesListItemModel
    {
        public string Name { get; set; }
        public string Content { get; set; }
        private int m_status;
        /// <summary>
        /// StatusString is a bool despite its name.
        /// </summary>
        public int Status { get => m_status; set 
            { 
                m_status = value; 
                // True exactly when Status is 0, so Status 0 gives true and Status 1 gives false.
                // It is recomputed on every Status assignment, overwriting any value set directly.
                StatusString = m_status == 0;
            }
        }
        public int DeviceId { get; set; }
        public string CreatedTime { get; set; }

        private bool m_statusString;
        public bool StatusString { get => m_statusString; set => m_statusString = value; }
    }

    //公司信息结果
    public sealed class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Director { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Location coordinates as doubles; WeatherKey is kept as a plain string beside them.
        /// </summary>
        public double Lng { get; set; }
        public double Lat { get; set; }
        public string SysName { get; set; }
        public int UserCount { get; set; }
        public string Description { get; set; }
        public string CreatedTime { get; set; }
        public string WeatherKey { get; set; }
    }
    public class GroupWeather
    {
        /// <summary>
        /// Pairs a key with a longitude/latitude coordinate.
        /// </summary>
        public string Key { get; set; }
        public double Lng { get; set; }
        public double Lat { get; set; }
    }
    //设备信息结果
    public class Device
    {
        /// <summary>
        /// Static and settable only inside this assembly, so it holds one value shared by every
        /// Device rather than one per instance.
        /// </summary>
        public static object RuntimePlatform { get; internal set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public string Model { get; set; }

        public double Lng { get; set; }
        public double Lat { get; set; }
        public string Address { get; set; }
        public Boolean OffAlm { get; set; }
        public string DeviceType { get; set; }
        public int TypeId { get; set; }
        public int OffAlmLmt { get; set; }
        public string LastTime { get; set; }
        public string Protocol { get; set; }
        public string GroupName { get; set; }
        public Boolean IsNetwork { get; set; }
        public string Image { get; set; }
        public string CreatedTime { get; set; }
        public Int32 Power { get; set; }

        public Int32 Signal { get; set; }

        public string PComCode { get; set; }

        public int OrderNo { get; set; }

        public int TempletId { get; set; }

        public string LinkUrl { get; set; }
    }

    /// <summary>
    /// Lighter device shape carrying three separate flags, OffAlm, DevAlm and DatAlm, plus the
    /// group path and a video id.
    /// </summary>
    public class DeviceBrif
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }

        public double Lng { get; set; }
        public double Lat { get; set; }

        public int ParenId { get; set; }
        public string Address { get; set; }
        public string DeviceType { get; set; }
        public int TypeId { get; set; }
        public Boolean OffAlm { get; set; }
        public Boolean DevAlm { get; set; }
        public Boolean DatAlm { get; set; }

        public string Time { get; set; }
        public string Image { get; set; }
        public string GroupName { get; set; }
        public string GroupPath { get; set; }
        public int VideoId { get; set; }
        public Int32 Power { get; set; }

        public Int32 Signal { get; set; }

        public string PComCode { get; set; }
    }

    // 设备组定义
    public sealed class DeviceGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public string GroupPath { get; set; }
        public string Description { get; set; }
        public int OrderNo { get; set; }
        public string CreatedTime { get; set; }
        /// <summary>
        /// Null or empty for a leaf. See the copying constructor below for how it is filled.
        /// </summary>
        public DeviceGroup[] Children { get; set; }

        public DeviceGroup()
        {
        }

        /// <summary>
        /// Builds a node from raw values and deep-copies the children: each child is rebuilt
        /// through this same constructor, so the recursion walks the whole subtree. A root with two
        /// children that each hold one grandchild yields four new descendant objects, none shared
        /// with the source array. The tree must be acyclic, because the recursion follows every
        /// Children array.
        /// </summary>
        public DeviceGroup(int id, string name, string path, string time, int pid, string description,
            int orderNo, DeviceGroup[] children)
        {
            Id = id;
            Name = name;
            GroupPath = path;
            ParentId = pid;
            CreatedTime = time;
            Description = description;
            OrderNo = orderNo;
            // A null or zero-length array is stored as given, so Children can be null or the
            // caller's own empty array. Only non-empty arrays are copied.
            if ((null == children) || (0 == children.Length))
            {
                Children = children;
            }
            else
            {
                List<DeviceGroup> chs = new List<DeviceGroup>();
                foreach (DeviceGroup child in children)
                {
                    chs.Add(new DeviceGroup(child.Id, child.Name, child.GroupPath, child.CreatedTime,
                        child.ParentId, child.Description, child.OrderNo, child.Children));
                }

                Children = chs.ToArray();
            }
        }
    }

    public class DevicePoint
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public string Image { get; set; }
        public Boolean OffAlm { get; set; }
        public int VideoId { get; set; }
        public int PointId { get; set; }
        public string PointName { get; set; }
        public int SignalType { get; set; }
        public int DataType { get; set; }
        public short RwMode { get; set; }
        public string Value { get; set; }
        public string UpdateTime { get; set; }
        public Int32 Power { get; set; }

        public Int32 Signal { get; set; }

        /// <summary>
        /// Unit starts as an empty string rather than null.
        /// </summary>
        public string Unit { get; set; } = string.Empty;
    }

    /// <summary>
    /// Device-type tree node with a device count and a fold flag. It also carries display extras:
    /// two image paths, two colour strings with default hex values, and fixed file names for two
    /// icons.
    /// </summary>
    public sealed class DeviceTypeGroup
    {
        public int Id { get; set; }
        public int DeviceTypeId { get; set; }
        public int DeviceCount { get; set; }
        public int ParentId { get; set; }
        public DeviceTypeGroup[] Children { get; set; }
        public string Image { get; set; }
        public bool IsFold { get; set; }

        private string m_name = string.Empty;
        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
                //数据库换不了，如果是链路设备改成智能网关。
                if (m_name == "链路设备")
                {
                    m_name = "智能网关";
                }
            }
        }
        /// <summary>
        /// B_IsCount defaults to true for every new node, including copied children.
        /// </summary>
        private bool m_bIsCount = true;
        public bool B_IsCount
        {
            get => m_bIsCount;
            set => m_bIsCount = value;
        }

        private string m_imageCJ = string.Empty;
        public string ImageCJ
        {
            get => m_imageCJ;
            set
            {
                m_imageCJ = value;
            }
        }
        private string m_imageKZ = string.Empty;
        public string ImageKZ
        {
            get => m_imageKZ;
            set
            {
                m_imageKZ = value;
            }
        }

        /// <summary>
        /// Default colours are hex strings. They are settable, so a caller can override them per
        /// node.
        /// </summary>
        private string m_kzColor = "#00a0ea";
        public string KZColor
        {
            get => m_kzColor;
            set => m_kzColor = value;
        }
        private string m_cjColor = "#23ac38";
        public string CjColor
        {
            get => m_cjColor;
            set => m_cjColor = value;
        }


        /// <summary>
        /// Read-only constant file names, the same for every instance.
        /// </summary>
        public string LikeImage
        {
            get => "likeImage.png";
        }

        public string PlcImage
        {
            get => "iconplc.png";
        }

        public DeviceTypeGroup()
        {
        }

        /// <summary>
        /// Same recursive deep copy as DeviceGroup's constructor. Because several parameters share
        /// names with properties, three assignments need this. Only the constructor arguments are
        /// carried over, so copied children get the default B_IsCount, ImageCJ, ImageKZ and
        /// colours.
        /// </summary>
        public DeviceTypeGroup(int id, string name, int deviceCount, int deviceTypeId, string Image, bool IsFold,
            int ParentId, DeviceTypeGroup[] children)
        {
            Id = id;
            // Goes through the Name setter, so a "链路设备" name arrives as "智能网关" at every level of a
            // copied tree.
            Name = name;
            DeviceCount = deviceCount;
            DeviceTypeId = deviceTypeId;
            this.ParentId = ParentId;
            this.IsFold = IsFold;
            this.Image = Image;
            if ((null == children) || (0 == children.Length))
            {
                Children = children;
            }
            else
            {
                List<DeviceTypeGroup> chs = new List<DeviceTypeGroup>();
                foreach (DeviceTypeGroup child in children)
                {
                    chs.Add(new DeviceTypeGroup(child.Id, child.Name, child.DeviceCount,
                        child.DeviceTypeId, child.Image, child.IsFold, child.ParentId, child.Children));
                }

                Children = chs.ToArray();
            }
        }
    }
}
