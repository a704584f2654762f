/*
 * Relay entry model whose Value setter also builds the display text ValueString.
 */
namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 猕猴（猕猴对象）
    /// </summary>
    public class Monkey
    {
        /// <summary>继电器名称</summary>
        public string Name { get; set; }

        /// <summary>是否常用</summary>
        public bool IsFavorite { get; set; }

        private int m_Value;

        /// <summary>值</summary>
        public int Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
                // Reads back through the Value getter after storing, so 3 becomes "3路" and -1
                // becomes "-1路".
                ValueString = Value.ToString() + "路";
            }
        }

        /// <summary>值显示</summary>
        public string ValueString { get; set; }
    }
}
