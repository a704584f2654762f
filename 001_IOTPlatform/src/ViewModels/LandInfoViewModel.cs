/*
 * Wraps a Land and exposes an editable Name that starts as an empty string.
 */
using IOTPlatform.Api.Models;
using System.ComponentModel;
using Xamarin.Forms;

namespace IOTPlatform.ViewModels
{
    public class LandInfoViewModel : INotifyPropertyChanged
    {

        Land m_land;
        string m_name = string.Empty;

        public LandInfoViewModel(Land land)
        {
            // The Land is kept in m_land, and Name is not taken from it.
            m_land = land;
        }

        public string Name
        {
            get=> m_name; 
            set=> m_name = value; 
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
