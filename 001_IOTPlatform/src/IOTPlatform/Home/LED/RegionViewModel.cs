/*
 * Turns a dictionary of row numbers to point arrays into one group per row, in ascending row
 * order. Each group is named "第" + number + "行" and holds its points in array order; for example,
 * keys 3 and 1 give the group for row 1 and then the group for row 3. An empty dictionary gives an
 * empty list.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using IOTPlatform.Api.Models;

namespace IOTPlatform.Home.LED
{
    /// <summary>
    /// LED区域(行)及其测点
    /// </summary>
    public class RegionsGroup : ObservableCollection<LedRegionPoint>
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// LED区域列表
    /// </summary>
    public class RegionViewModel
    {
        public ObservableCollection<RegionsGroup> RegionRowList { get; } = new ObservableCollection<RegionsGroup>();

        public RegionViewModel(ConcurrentDictionary<int, LedRegionPoint[]> regionPoints)
        {
            foreach (var key in regionPoints.Keys.OrderBy(k => k))
            {
                var group = new RegionsGroup { Id = key, Name = "第" + key + "行" };
                foreach (var point in regionPoints[key])
                    group.Add(point);
                RegionRowList.Add(group);
            }
        }
    }
}
