/*
 * Displays one alarm message's content, name and time in labelled controls, and closes the page
 * from the back button handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Model;

namespace IOTPlatform.Pages.Message
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmAckInfoPage : ContentPage
    {
        private readonly MsgListItemModel m_alarm;

        public AlarmAckInfoPage( MsgListItemModel alarm ) {
            // Must run before the assignments below, since it creates the named controls they
            // write to.
            InitializeComponent();

            m_alarm = alarm;
            edtValue.Text = alarm.Content;
            lblAckName.Text = alarm.Name;
            lblAckTime.Text = alarm.AlarmTime;
        }

        void IbtnBack_Click( object sender, EventArgs e ) {
            // Returns to whichever page pushed this one.
            Navigation.PopAsync();
        }
    }
}
