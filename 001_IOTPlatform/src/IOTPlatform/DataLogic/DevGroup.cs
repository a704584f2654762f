/*
 * Turns an API device group and its nested children into a tree of DevGroup nodes that each know
 * their parent, so code can walk up or down the tree and tell roots from leaves. The constructor
 * that takes a parent recurses over the group's children, building the whole subtree at once. Only
 * BgkColor raises PropertyChanged; changes to name, fold state or device count do not notify a
 * bound view.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace IOTPlatform.DataLogic
{
    public class DevGroup : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Builds a root node from a newly constructed API group.
        /// </summary>
        public DevGroup() : this(new Iiot.Api.Models.DeviceGroup()) { }
        /// <summary>
        /// Creates a root node, since the parent passed on is null.
        /// </summary>
        public DevGroup(Iiot.Api.Models.DeviceGroup group) : this(null, group) { }

        private int m_id;
        private string m_name;
        private readonly string m_path;
        private readonly DevGroup m_parent;
        private bool m_isFold;
        private string bgColor;
        private int m_subDevicesCount;
       

        public DevGroup Parent { get { return m_parent; } }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public int Id { get { return m_id; } }
        public string Path { get { return m_path; } }
        
        public bool IsRoot { get { return m_parent == null; } }
        /// <summary>
        /// Reads the current Children list, which the setter can replace, so the answer follows
        /// whatever list is assigned.
        /// </summary>
        public bool IsLeaf { get { return m_children.Count == 0; } }

        private List<DevGroup> m_children = new List<DevGroup>();
        public List<DevGroup> Children
        {
            get { return m_children; }
            set { m_children = value; }
        }
        /// <summary>
        /// Copies path, name and id from the API group, then builds one child node per entry with
        /// this node as parent; a null or empty Children array leaves the node a leaf.
        /// </summary>
        public DevGroup(DevGroup parent, Iiot.Api.Models.DeviceGroup group)
        {
            m_parent = parent;
            m_path = group.GroupPath;
            m_name = group.Name;
            m_id = group.Id;
            if (group.Children != null && group.Children.Length != 0)
            {
                for (int i = 0; i < group.Children.Length; ++i)
                {
                    m_children.Add(new DevGroup(this, group.Children[i]));
                }
            }
        }

        public bool IsFold
        {
            get
            {
                return m_isFold;
            }

            set
            {
                m_isFold = value;
            }
        }

        public string BgkColor 
        {
            get
            {
                return bgColor;
            }

            set
            {
                bgColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BgkColor"));
            }
        }

        public int SubDevicesCount
        {
            get { return m_subDevicesCount; }
            set { m_subDevicesCount = value; }
        }
    }
}
