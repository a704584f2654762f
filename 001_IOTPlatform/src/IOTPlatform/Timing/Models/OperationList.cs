/*
 * Process-wide holder for one shared list of OperationSpan items, reached through GetInstance.
 */
using System.Collections.Generic;

namespace Iiot.Timing.Models
{
   public class OperationList
    {
        private static readonly OperationList s_instance = new OperationList();

        /// <summary>
        /// Starts empty; the setter can replace the whole list, including with null.
        /// </summary>
        private List<OperationSpan> m_allAddOperation = new List<OperationSpan>();
        public static OperationList GetInstance()
        {
            return s_instance;
        }
        public List<OperationSpan> AllAddOperation
        {
            get
            {
                return m_allAddOperation;
            }
            set 
            {
                m_allAddOperation = value;
            }
        }

    }
}
