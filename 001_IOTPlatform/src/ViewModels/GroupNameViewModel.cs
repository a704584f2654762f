/*
 * Holds a list of group list view models for a view to bind to.
 */
using IOTPlatform.Api.Models;
using System.Collections.Generic;

namespace IOTPlatform.ViewModels
{
    public class GroupNameViewModel
    {

        public List<GroupListViewModel> GroupListViews { get; set; } = new List<GroupListViewModel>();
        public GroupNameViewModel(List<GroupListViewModel> listModel)
        {
            // The caller's list replaces the empty default, so a null argument leaves the property
            // null.
            GroupListViews = listModel;
        }
    }
}
