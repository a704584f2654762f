/*
 * Groups alarm items by their Name into MsgGroup lists, each a plain List of items that also
 * carries the shared name, so a grouped list can bind to RealRowList.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IOTPlatform.Model;

namespace IOTPlatform.ViewModels
{
    /// <summary>
    /// 实时报警：按设备分组
    /// </summary>
    public class MsgViewModel
    {
        public ObservableCollection<MsgGroup> RealRowList { get; }

        public MsgViewModel(List<MsgListItemModel> datas)
        {
            // GroupBy keeps the order in which each name first appears and the original item order
            // inside each group; a null list throws.
            RealRowList = new ObservableCollection<MsgGroup>(datas.GroupBy(d => d.Name).Select(g => new MsgGroup(g.Key, g)));
        }
    }

    public class MsgGroup : List<MsgListItemModel>
    {
        public string Name { get; }

        public MsgGroup(string name, IEnumerable<MsgListItemModel> items) : base(items)
        {
            Name = name;
        }
    }
}
