/*
 * Holds one alarm list entry and keeps a display string beside each coded field. Setting Category,
 * Type, Level or Status matches the number against the nested enums or fixed codes and writes
 * CategoryStr, TypeStr, LevelStr or StatusStr. The numbers are never range-checked, so an unknown
 * code gets a fallback label. The string properties are public and settable, so writing one
 * directly does not change its code, and the next write of the code overwrites it.
 */
using System;

namespace IOTPlatform.Model
{
    public class MsgListItemModel
    {
        /// <summary>
        /// Codes 0 to 3 in declaration order, matched by Category's setter.
        /// </summary>
        public enum AlmCategoryType
        {
            System = 0,
            Device,
            Data,
            Program
        }

        /// <summary>
        /// Codes 0 to 6 in declaration order, so DataUltralimit is 3 and ResultUnusual is 6;
        /// matched by Type's setter.
        /// </summary>
        public enum AlmType
        {
            SystemUnusual = 0,
            StateUnusual,
            HandleError,
            DataUltralimit,
            ChangeUltralimit,
            ProcessUnusual,
            ResultUnusual,
        }

        /// <summary>
        /// Numbering starts at 1, so a Level of 0 falls to the default label 其他.
        /// </summary>
        public enum AlmLevel
        {
            Common = 1,
            Important,
            Urgency,
        }

        public string Id { get; set; }
        public string AlarmTime { get; set; }
        private int m_category;
        /// <summary>
        /// Each assignment rewrites CategoryStr. For example, 2 casts to Data and gives 数据报警, while
        /// 4 or -1 matches no case and gives 未知报警. Until this setter runs, CategoryStr stays null
        /// even though the code reads 0.
        /// </summary>
        public int Category
        {
            get => m_category;
            set
            {
                m_category = value;
                switch (m_category)
                {
                    case (int)AlmCategoryType.System:
                        CategoryStr = "系统报警";
                        break;
                    case (int)AlmCategoryType.Device:
                        CategoryStr = "设备报警";
                        break;
                    case (int)AlmCategoryType.Data:
                        CategoryStr = "数据报警";
                        break;
                    case (int)AlmCategoryType.Program:
                        CategoryStr = "程序报警";
                        break;
                    default:
                        CategoryStr = "未知报警";
                        break;
                }
            }
        }
        public string CategoryStr { get; set; }

        private int m_type;
        /// <summary>
        /// Follows the same pattern as Category: 4 gives 变化超限, and anything outside 0 to 6 gives
        /// 未知异常.
        /// </summary>
        public int Type
        {
            get => m_type;
            set
            {
                m_type = value;
                switch (m_type)
                {
                    case (int)AlmType.SystemUnusual:
                        TypeStr = "系统异常";
                        break;
                    case (int)AlmType.StateUnusual:
                        TypeStr = "状态异常";
                        break;
                    case (int)AlmType.HandleError:
                        TypeStr = "操作失败";
                        break;
                    case (int)AlmType.DataUltralimit:
                        TypeStr = "数值超限";
                        break;
                    case (int)AlmType.ChangeUltralimit:
                        TypeStr = "变化超限";
                        break;
                    case (int)AlmType.ProcessUnusual:
                        TypeStr = "过程异常";
                        break;
                    case (int)AlmType.ResultUnusual:
                        TypeStr = "结果异常";
                        break;
                    default:
                        TypeStr = "未知异常";
                        break;
                }
            }
        }
        public string TypeStr { get; set; }

        private int m_level;
        /// <summary>
        /// For example, 3 gives 紧急, while 0 or 4 gives 其他.
        /// </summary>
        public int Level
        {
            get => m_level;
            set
            {
                m_level = value;
                switch (m_level)
                {
                    case (int)AlmLevel.Common:
                        LevelStr = "一般";
                        break;
                    case (int)AlmLevel.Important:
                        LevelStr = "重要";
                        break;
                    case (int)AlmLevel.Urgency:
                        LevelStr = "紧急";
                        break;
                    default:
                        LevelStr = "其他";
                        break;
                }
            }
        }
        public string LevelStr { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public string Content { get; set; }
        private int m_status;
        /// <summary>
        /// Only 0 and 1 are mapped. Any other value leaves StatusStr as it was, which is null if it
        /// was never set, so StatusStr can disagree with Status.
        /// </summary>
        public int Status
        {
            get => m_status;
            set
            {
                m_status = value;
                if (m_status == 0)
                {
                    this.StatusStr = "未处理";
                }
                else if(m_status == 1)
                {
                    this.StatusStr = "已处理";
                }
            }
        }
        public string StatusStr { get; set; }
        public string AckName { get; set; }
        public string AckContent { get; set; }
        public string AckTime { get; set; }
    }
}
