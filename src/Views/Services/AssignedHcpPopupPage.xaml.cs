/*
 * Shows a popup with the assigned Hcp's photo, name, phone number and qualifications, taken from
 * the request record, while a notification sound plays on loop. The sound keeps repeating until
 * the event handler stops it and pops the top popup.
 */
using System;
using ZenteTo.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignedHcpPopupPage
    {
        private PatientRequestInformation _requestInformation;
        private Plugin.SimpleAudioPlayer.ISimpleAudioPlayer player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
        public AssignedHcpPopupPage(PatientRequestInformation requestInformation)
        {
            InitializeComponent();

            _requestInformation = requestInformation;
            player.Load("notification.mp3");
            // Looping repeats the sound until GoToActiveRequestPage calls Stop.
            player.Loop = true;
            player.Play();
            Photo.Source = requestInformation.PhotoPath;
            AssignedHcpName.Text = requestInformation.HcpFullName;
            PhoneNumber.Text = requestInformation.HcpPhoneNumber;
            Qualifications.Text = requestInformation.Qualifications;
        }

        private async void GoToActiveRequestPage(object sender, EventArgs e)
        {
            // Stopping first keeps the looping sound from outliving the popup.
            player.Stop();
            await PopupNavigation.PopAsync();
        }
    }
}
