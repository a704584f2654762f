/*
 * Carries a list of SetItemListModel entries as the source for a list view.
 */
using IOTPlatform.Model;
using System.Collections.Generic;

namespace IOTPlatform.ViewModels
{
    public class SetItemViewModel
    {

        public List<SetItemListModel> ListViewSource { get; set; } = new List<SetItemListModel>();
        public SetItemViewModel(List<SetItemListModel> listModel)
        {
            // The caller's list replaces the empty default, and a null argument makes the property
            // null.
            ListViewSource = listModel;
        }
    }
}
