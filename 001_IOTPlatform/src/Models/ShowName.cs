/*
 * Wraps one settable string property in a plain data holder.
 */
namespace IOTPlatform.Pages.Me
{
    public class ShowName
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string Name
        {
            // Returns null until a value is assigned.
            get;
            set;
        }
    }
}
