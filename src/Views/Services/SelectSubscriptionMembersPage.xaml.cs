/*
 * Lets the logged-in user choose who joins a subscription plan (themself, dependants and family
 * members), shows a running total price, and submits the subscription before opening a bank or
 * card payment page. The constructor stores the plan, currency, fee and yearly flag, starts the
 * async data load and computes a first price. The checkbox and month picker handlers update the
 * selection lists and call AdjustPrice. AdjustPrice writes TOTAL_AMOUNT and TOTAL_MONTHS_FEE,
 * which OnContinueClicked later sends to the server, so the price must be recalculated after every
 * selection change.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSubscriptionMembersPage : ContentPage
    {
        /// <summary>
        /// Fee passed in by the caller; AdjustPrice multiplies it by the member count and the
        /// number of months.
        /// </summary>
        private decimal FEE_AMOUNT;
        private decimal TOTAL_AMOUNT;
        /// <summary>
        /// Fee for one member over the chosen months; it is sent as Fee, while TOTAL_AMOUNT is sent
        /// as TotalFee.
        /// </summary>
        private decimal TOTAL_MONTHS_FEE; 
        private string SELECTED_CURRENCY;
        private bool IS_YEARLY;
        private SubscriptionPlanInformation subscriptionPlanInformation;
        private readonly ApiServices _apiServices = new ApiServices();
        ObservableCollection<DependantInformation> dependants = new ObservableCollection<DependantInformation>();
        List<DependantInformation> selectedDependants = new List<DependantInformation>();
        ObservableCollection<FamilyMember> FamilyMembers = new ObservableCollection<FamilyMember>();
        List<FamilyMember> selectedFamilyMembers = new List<FamilyMember>();
        /// <summary>
        /// Stays 1 for yearly plans, because AdjustPrice reads the picker only when IS_YEARLY is
        /// false.
        /// </summary>
        int NUMBER_OF_MONTHS = 1;
        public SelectSubscriptionMembersPage(SubscriptionPlanInformation _subscriptionPlanInformation, string _SELECTED_CURRENCY, decimal _FEE_AMOUNT, bool _IS_YEARLY)
		{
			InitializeComponent ();
            subscriptionPlanInformation = _subscriptionPlanInformation;
            SELECTED_CURRENCY = _SELECTED_CURRENCY;
            FEE_AMOUNT = _FEE_AMOUNT;
            IS_YEARLY = _IS_YEARLY;
            // Yearly plans have no month choice, so the picker is hidden.
            if(IS_YEARLY)
            {
                MonthSelectorLayout.IsVisible = false;
            }
            SelectedCurrency.Text = _SELECTED_CURRENCY;
            Total_fee.Text = _FEE_AMOUNT.ToString();
            // Selects the first picker entry so that AdjustPrice has an item to parse.
            NumberOfMonthSelector.SelectedIndex = 0;
            // setData is async void and is not awaited, so AdjustPrice runs while the selection
            // lists are still empty and the first total counts only the self checkbox.
            setData();
            AdjustPrice();
        }

        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }

        public async void setData()
        {

            // PatientId is used to fetch the sponsored dependants; ImageLink is applied only when
            // it is not empty.
            string loginPatientId = await SecureStorage.GetAsync("PatientId");
            string imgLink = await SecureStorage.GetAsync("ImageLink");
            FullName.Text = await SecureStorage.GetAsync("FullName");
            if (!String.IsNullOrEmpty(imgLink))
            {
                profile.Source = imgLink;
            }
            dependants = await _apiServices.GetDependantUnderSponser(loginPatientId);
            setDependants(dependants);
        }

        /// <summary>
        /// Shows a waiting popup, binds the dependant list, then fetches and binds the family
        /// members before closing the popup.
        /// </summary>
        public async void setDependants(ObservableCollection<DependantInformation> dependants)
        {
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Please wait ..."), true);
            // A null result leaves the dependant list and label untouched; only an empty list
            // shows the no-beneficiaries text.
            if (dependants != null)
            {
                if (dependants.Count == 0)
                {
                    lblNoDependants.IsVisible = true;
                    lblNoDependants.Text = "You have no beneficiaries";
                }
                else
                {
                    lblNoDependants.IsVisible = false;
                }
                listDependents.ItemsSource = dependants;
                // Height assumes two items per row at 200 units each; for example, 5 dependants
                // give Ceiling(2.5) = 3 rows, which is 600.
                listDependents.HeightRequest = Math.Ceiling((double)dependants.Count / 2) * 200;
            }

            // The family members are fetched only after the dependants are bound, while the
            // waiting popup is still open.
            FamilyMembers = await _apiServices.GetFamilyMembers();


            if (FamilyMembers != null)
            {
                listFamilyMembers.ItemsSource = FamilyMembers;
                listFamilyMembers.HeightRequest = Math.Ceiling((double)FamilyMembers.Count / 2) * 200;
            }
            else
            {
                // Only a null result shows the no-family-members label; an empty collection shows
                // an empty list with no label.
                lblNoFamilyMembers.IsVisible = true;
            }
            try
            {
                // Any exception from closing the popups is swallowed, so a failure here does not
                // crash the page.
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            catch { }
        }

        async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        //Calculate and writes the total amount of fee
        public void AdjustPrice()
        {
            // For monthly plans the month count is parsed from the picker; a null selection or a
            // non-numeric item falls back to 1.
            if(!IS_YEARLY)
            {
                try
                {
                    NUMBER_OF_MONTHS = Int32.Parse(NumberOfMonthSelector.SelectedItem.ToString());
                }
                catch
                {
                    NUMBER_OF_MONTHS = 1;
                }
            }
            // The member count is rebuilt from scratch on each call, from the self checkbox plus
            // both selection lists.
            int NUMBER_OF_MEMBERS = 0;
            if (checkBoxSelf.IsChecked)
            {
                NUMBER_OF_MEMBERS += 1;
            }
            NUMBER_OF_MEMBERS += selectedDependants.Count;
            NUMBER_OF_MEMBERS += selectedFamilyMembers.Count;

            // Example: fee 10, with self, 2 dependants and 1 family member checked (4 members),
            // over 3 months gives 120; TOTAL_MONTHS_FEE is then 30.
            TOTAL_AMOUNT = FEE_AMOUNT * NUMBER_OF_MEMBERS * NUMBER_OF_MONTHS;

            TOTAL_MONTHS_FEE = (FEE_AMOUNT * NUMBER_OF_MONTHS);
            Total_fee.Text = TOTAL_AMOUNT.ToString();
        }
        
        //This method selects and writes the members to the list
        private void DependantMemberChecked(object sender, CheckedChangedEventArgs e)
        {
            // The checkbox's BindingContext is the list item its template is bound to; unchecking
            // removes the first entry equal to that item.
            var checkBox = sender as CheckBox;
            var member = (DependantInformation)checkBox.BindingContext;

            if (member != null)
            {
                if (checkBox.IsChecked)
                {
                    selectedDependants.Add(member);
                }
                else
                {
                    selectedDependants.Remove(member);
                }
            }
            AdjustPrice();
        }

        /// <summary>
        /// AdjustPrice reads checkBoxSelf.IsChecked directly, so recalculating the price is all
        /// that is needed here.
        /// </summary>
        private void SelfCheckChanged(object sender, CheckedChangedEventArgs e)
        {
            AdjustPrice();
        }

        private void FamilyMemberChecked(object sender, CheckedChangedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // Same add/remove pattern as DependantMemberChecked, but applied to the family member
            // list.
            var member = (FamilyMember)checkBox.BindingContext;

            if (member != null)
            {
                if (checkBox.IsChecked)
                {
                    selectedFamilyMembers.Add(member);
                }
                else
                {
                    selectedFamilyMembers.Remove(member);
                }
            }
            AdjustPrice();
        }


        /// <summary>
        /// Redirects to payment page appropriately depending on which currency is selected
        /// </summary>
        private async void OnContinueClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new WaitingPopup("Please wait ..."), false);
            string loggedId = await SecureStorage.GetAsync("UserId");
            // The subscribing users are the logged-in UserId, if self is checked, followed by the
            // UserIds of the selected dependants.
            List<string> users = new List<string>();
            // The logged-in user is the payer, and the first subscriber when the "self" box is
            // checked.
            if (checkBoxSelf.IsChecked)
                users.Add(loggedId);
            foreach (var user in selectedDependants)
            {
                users.Add(user.UserId);
            }

            // The subscription is created inactive and waiting for approval; it becomes payable
            // through the payment page opened below.
            SubscriptionInformation subscriptionInformation = new SubscriptionInformation
            {
                IsAnnualSubscription = IS_YEARLY,
                Currency = this.SELECTED_CURRENCY,
                Fee = this.TOTAL_MONTHS_FEE,
                NumberOfSubscribers = users.Count,
                Status = UserSubscriptionStatus.In_Active,
                SubscribingUsers = users,
                SubscriptionPlanId = subscriptionPlanInformation.SubscriptionPlanId,
                SubscriptionPlanFeeId = subscriptionPlanInformation.SubscriptionPlanFeeId,
                TotalFee = this.TOTAL_AMOUNT,
                TransactionStatus = TransactionStatus.Waiting_For_Approval,
                PayerUserId = loggedId
            };
            // Yearly subscriptions send NumberOfMonths as 0 instead of the month count.
            if(IS_YEARLY)
            {
                subscriptionInformation.NumberOfMonths = 0;
            }
            else
            {
                subscriptionInformation.NumberOfMonths = NUMBER_OF_MONTHS;
            }
            // ETB is paid by bank payment and every other currency by card; the navigation below
            // branches on the same test.
            if (subscriptionInformation.Currency == "ETB")
            {    
                subscriptionInformation.PaymentMethod = PaymentMethod.Bank_Payment;
            }
            else
            {
                subscriptionInformation.PaymentMethod = PaymentMethod.CARD_PAYMENT;
            }
            var result = await _apiServices.CreateSubscription(subscriptionInformation);
            // The waiting popup is closed before any alert is shown, and a failure to close it is
            // ignored.
            try
            {
                await PopupNavigation.PopAllAsync(true);
            }
            catch { }
            // CreateSubscription returns either a UserSubscriptionPayment, which continues to
            // payment, or another value that is compared with the "alreadysubscribed" marker.
            if (result is UserSubscriptionPayment) 
            {
                UserSubscriptionPayment usp = (UserSubscriptionPayment)result;
                if (usp != null)
                  {

                         await DisplayAlert("", "Subscription Plan is created Successfully. Press continue to process your payment. ", "Continue");
                        if (SELECTED_CURRENCY=="ETB")
                        {
                            // The payment record is handed to the next page, so the payment is
                            // tied to the subscription that was just created.
                            SelectBankPage bankPage = new SelectBankPage(usp, null);
                            await Navigation.PushAsync(bankPage);
                        }
                        else
                        {
                            StripePaymentPage stripePaymentPage = new StripePaymentPage(usp, null);
                            await Navigation.PushAsync(stripePaymentPage);
                        }
                   }
                 else
                  {
                        await DisplayAlert("", "Creating Subscription failed. Please try again.", "Ok");
                   }
            }
            else
            {
                if (result == "alreadysubscribed")
                {
                    // The personal message is used only when the payer is the single subscriber;
                    // in every other case a message about the selected users is shown.
                    if (subscriptionInformation.SubscribingUsers.Count == 1 && subscriptionInformation.SubscribingUsers.Contains(loggedId))
                    {
                        await DisplayAlert("Error", "You are already subscribed to the subscription plan selected.", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Error", "There is already subscribed user from selected subscribing users.", "Ok");
                    }
                }
                else
                {
                    await DisplayAlert("", "Creating Subscription failed. Please try again.", "Ok");
                }
            }
            
        }

        /// <summary>
        /// A change in the month picker recalculates the total right away.
        /// </summary>
        private async void MonthChanged(object sender, EventArgs e)
        {
            AdjustPrice();
        }
    }
}
