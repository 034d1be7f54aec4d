/*
 * Lets the signed-in user choose who a medical package is bought for (themselves, their dependants
 * and their family members), shows the running price and submits the purchase. The constructor
 * starts setPrice and setData. setPrice picks ETB or USD pricing from the stored phone number and
 * fills FEE_AMOUNT. setData loads the profile and then hands off to setDependants, which fills
 * both member lists from ApiServices. Checkbox handlers keep the two selection lists in step with
 * the UI, and each change reruns AdjustPrice. OnContinueClicked reads the shared fields to build
 * and send the purchase, then routes to a payment page chosen by the returned currency.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenteTo.Models;
using ZenteTo.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPackageMembersPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Per-member price in the chosen currency. It stays 0 until setPrice has read the phone
        /// number, so any total computed before then is 0.
        /// </summary>
        decimal FEE_AMOUNT;
        /// <summary>
        /// Last total computed by AdjustPrice; OnContinueClicked sends it as TotalFee without
        /// recomputing it.
        /// </summary>
        decimal TOTAL_AMOUNT;
        ObservableCollection<DependantInformation> dependants = new ObservableCollection<DependantInformation>();
        /// <summary>
        /// Dependants whose checkbox is ticked, changed only by DependantMemberChecked.
        /// </summary>
        List<DependantInformation> selectedDependants = new List<DependantInformation>();

        ObservableCollection<FamilyMember> FamilyMembers = new ObservableCollection<FamilyMember>();
        /// <summary>
        /// Family members whose checkbox is ticked, changed only by FamilyMemberChecked.
        /// </summary>
        List<FamilyMember> selectedFamilyMembers = new List<FamilyMember>();
        PackageInformation packageInformation;
        public SelectPackageMembersPage(PackageInformation _packageInformation)
        {
            InitializeComponent();
            packageInformation = _packageInformation;
            // setPrice and setData are async void, so each returns to the constructor at its first
            // await. AdjustPrice runs without waiting for either one to finish; setPrice runs it
            // again once the fee is known.
            setPrice();
            setData();
            AdjustPrice();
        }

        /// <summary>
        /// Chooses the currency from the stored phone number. A number starting with +251 or 09
        /// uses Price in ETB; any other number, or none stored, uses PriceInUSD. OnContinueClicked
        /// later reads the currency label text back to pick the payment method.
        /// </summary>
        public async void setPrice()
        {
            var phoneNumber = await SecureStorage.GetAsync("PhoneNumber");
            if (phoneNumber != null)
            {
                if (phoneNumber.StartsWith("+251") || phoneNumber.StartsWith("09"))
                {
                    SelectedCurrency.Text = "ETB";
                    Total_fee.Text = packageInformation.Price.ToString();
                    FEE_AMOUNT = packageInformation.Price;
                }
                else
                {
                    SelectedCurrency.Text = "USD";
                    Total_fee.Text = packageInformation.PriceInUSD.ToString();
                    FEE_AMOUNT = packageInformation.PriceInUSD;
                }
            }
            else
            {
                SelectedCurrency.Text = "USD";
                Total_fee.Text = packageInformation.PriceInUSD.ToString();
                FEE_AMOUNT = packageInformation.PriceInUSD;
            }
            // Total_fee was just set to the single fee, so recompute it as the fee times the
            // members already ticked.
            AdjustPrice();
        }
        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
        /// <summary>
        /// Reads the signed-in patient's id, photo link and name from secure storage, then fetches
        /// that patient's dependants and passes them to setDependants. When no link is stored,
        /// profile keeps the image it already has.
        /// </summary>
        public async void setData()
        {
            var loginPatientId =  await SecureStorage.GetAsync("PatientId");
            var imgLink =  await SecureStorage.GetAsync("ImageLink");
            FullName.Text = await SecureStorage.GetAsync("FullName");
            if (!string.IsNullOrEmpty(imgLink))
            {
                profile.Source = imgLink;
            }
            dependants = await _apiServices.GetDependantUnderSponser(loginPatientId);
            setDependants(dependants);

        }

        /// <summary>
        /// Shows a waiting popup while family members are fetched, binds both lists and closes all
        /// popups at the end. A null dependants collection leaves the dependant list and its label
        /// untouched.
        /// </summary>
        public async void setDependants(ObservableCollection<DependantInformation> dependants)
        {
            await PopupNavigation.Instance.PushAsync(new Views.Templates.WaitingPopup("Please wait ..."));
            if (dependants != null)
            {
                if (dependants.Count==0)
                {
                    lblNoDependants.IsVisible = true;
                    lblNoDependants.Text = "You have no beneficiaries";
                }
                else
                {
                    lblNoDependants.IsVisible = false;
                }
                listDependents.ItemsSource = dependants;
                // Items take two per row at 200 units per row, so 5 dependants need Math.Ceiling(5
                // / 2.0) = 3 rows, a height of 600.
                listDependents.HeightRequest = Math.Ceiling((double)dependants.Count / 2) * 200;
            }
            FamilyMembers = await _apiServices.GetFamilyMembers();
           if (FamilyMembers != null)
            {
                listFamilyMembers.ItemsSource = FamilyMembers;
                listFamilyMembers.HeightRequest = Math.Ceiling((double)FamilyMembers.Count / 2) * 200;
            }
            else
            {
                // The label is shown only when the fetch returns null; an empty collection leaves
                // it hidden and the list at height 0.
                lblNoFamilyMembers.IsVisible = true;
            }

            // Any exception while closing the popups is swallowed, so the page stays usable.
            try
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            catch { }

        }

        private async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        /// <summary>
        /// Counts the self checkbox plus both selection lists and multiplies the count by
        /// FEE_AMOUNT. For example, with a fee of 50, self ticked, two dependants and one family
        /// member, that is 4 members and a total of 200. With nothing ticked the total is 0.
        /// </summary>
        public void AdjustPrice()
        {
            int numberOfMembers = 0;
            if (checkBoxSelf.IsChecked)
            {
                numberOfMembers = numberOfMembers + 1;
            }
            numberOfMembers = numberOfMembers + selectedDependants.Count;
            numberOfMembers = numberOfMembers + selectedFamilyMembers.Count;
            TOTAL_AMOUNT = FEE_AMOUNT * numberOfMembers;
            Total_fee.Text = TOTAL_AMOUNT.ToString();
        }

        private void DependantMemberChecked(object sender, CheckedChangedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // The checkbox sits in a list item template, so its BindingContext is the dependant
            // that row shows.
            var memberInfo = (DependantInformation)checkBox.BindingContext;
            if (memberInfo !=null)
            {
                if(checkBox.IsChecked)
                {
                    // Ticking adds the item and unticking removes it, so the list follows the
                    // checked rows that AdjustPrice and OnContinueClicked count.
                    selectedDependants.Add(memberInfo);
                }
                else
                {
                    selectedDependants.Remove(memberInfo);
                }
            }
            AdjustPrice();
        }
        private void SelfCheckChanged(object sender, CheckedChangedEventArgs e)
        {
            AdjustPrice();
        }

        private void FamilyMemberChecked(object sender, CheckedChangedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // Same pattern as DependantMemberChecked, but for rows of listFamilyMembers.
            var memberInfo = (FamilyMember)checkBox.BindingContext;
            if (memberInfo != null)
            {
                if (checkBox.IsChecked)
                {
                    selectedFamilyMembers.Add(memberInfo);
                }
                else
                {
                    selectedFamilyMembers.Remove(memberInfo);
                }
            }
            AdjustPrice();
        }

        /// <summary>
        /// Builds one inactive UserMedicalPackage per chosen person and a pending payment record,
        /// and collects the ids in members in the order self, then dependants, then family members.
        /// </summary>
        private async void OnContinueClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new Views.Templates.WaitingPopup("Please wait ..."), false);
            var loggedId = await SecureStorage.GetAsync("UserId");
            var loggedPatientId = await SecureStorage.GetAsync("PatientId");
            var userMedicalPackage = new UserPackageInformation();
            userMedicalPackage.UserMedicalPackages = new List<UserMedicalPackage>();
            List<int> members = new List<int>();
            if(checkBoxSelf.IsChecked)
            {
                // The stored patient id string is parsed to int for both the member list and the
                // package entry.
                members.Add(int.Parse(loggedPatientId));
                userMedicalPackage.UserMedicalPackages.Add(
                    new UserMedicalPackage
                    {
                        PatientId = int.Parse(loggedPatientId),
                        PackageUserType = PackageUserType.Patient,
                        MedicalPackageId = packageInformation.PackageId,
                        PackageStatus = UserPackageStatus.In_Active,
                        DateCreated = DateTime.Now
                    }
                    );
            }
            foreach (var item in selectedDependants)
            {
                members.Add(item.PatientId);
                userMedicalPackage.UserMedicalPackages.Add(
                    new UserMedicalPackage
                    {
                        PatientId = item.PatientId,
                        PackageUserType = PackageUserType.Patient,
                        MedicalPackageId = packageInformation.PackageId,
                        PackageStatus = UserPackageStatus.In_Active,
                        DateCreated = DateTime.Now
                    }
                    );
            }
            
            foreach (var item in selectedFamilyMembers)
            {
                // The FamilyMemberId goes into PatientId, and PackageUserType.FamilyMember marks
                // which kind of id it is.
                members.Add(item.FamilyMemberId);
                userMedicalPackage.UserMedicalPackages.Add(
                    new UserMedicalPackage
                    {
                        PatientId = item.FamilyMemberId,
                        PackageUserType = PackageUserType.FamilyMember,
                        MedicalPackageId = packageInformation.PackageId,
                        PackageStatus = UserPackageStatus.In_Active,
                        DateCreated = DateTime.Now
                    }
                    );
            }

            // NumberOfMembers comes from the same three sources AdjustPrice counts, so TotalFee
            // equals Fee times NumberOfMembers. The ETB label selects one payment method, and any
            // other currency selects Stripe.
            userMedicalPackage.UserMedicalPackagePayment = new UserMedicalPackagePayment
            {
                Fee = FEE_AMOUNT,
                TotalFee = TOTAL_AMOUNT,
                NumberOfMembers = members.Count,
                PayerUserId = loggedId,
                Currency = SelectedCurrency.Text,
                TransactionStatus = TransactionStatus.Pending,
                PaymentMethod = (SelectedCurrency.Text == "ETB") ? PaymentMethod.CBEBirr : PaymentMethod.Stripe,
                DateCreated = DateTime.Now
            };
            userMedicalPackage.Members = members;
            var result = await _apiServices.BuyPackage(userMedicalPackage);
            // The waiting popup is closed before any alert or navigation; an exception while
            // closing it is ignored.
            try
            {
                await PopupNavigation.PopAllAsync();
            }
            catch { }
            // BuyPackage can return the created purchase or some other value that describes the
            // failure, so the type of the result decides the path.
            if (result is UserPackageInformation)
            {
                var usp = (UserPackageInformation)result;
                if (usp != null)
                {
                    await DisplayAlert(Constants.AppName, "Purchase for selected Package is initiated successfully . Press continue to process your payment. ", "Continue");
                    // For ETB, a payment URL in the response opens the URL-based payment page;
                    // without one the user goes on to pick a bank. Any other currency goes to the
                    // Stripe page.
                    if(usp.UserMedicalPackagePayment.Currency == "ETB")
                    {
                        if (usp.UserMedicalPackagePayment.TelebirrPaymentUrl != null)
                        {
                            var telebirrPaymentPage = new Payment.TelebirrPaymentPage(usp.UserMedicalPackagePayment.TelebirrPaymentUrl);
                            await Navigation.PushAsync(telebirrPaymentPage);
                        }
                        else
                        {
                            SelectBankPage selectBankPage = new SelectBankPage(null, usp.UserMedicalPackagePayment);
                            await Navigation.PushAsync(selectBankPage);
                        }
                    }                    
                    else
                    {
                        StripePaymentPage stripePaymentPage = new StripePaymentPage(null, usp.UserMedicalPackagePayment);
                        await Navigation.PushAsync(stripePaymentPage);
                    }
                }
                else
                {
                    await DisplayAlert(Constants.AppName, "Creating purchase failed. Please try again.", "Ok");
                }
            }
            else
            {
                // The message depends on who was selected. If the only member is the signed-in
                // patient (self ticked and nothing else), the user is told they already own the
                // package; otherwise one of the selected people already has it active.
                if (result == "alreadypurchased")
                {
                    if (userMedicalPackage.Members.Count == 1 && userMedicalPackage.Members.Contains(int.Parse(loggedPatientId)))
                    {
                        await DisplayAlert("Error", "You already purchased the package selected.", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Error", "There is already active user for the package selected from selected users.", "Ok");
                    }
                }
                else
                {
                    await DisplayAlert(Constants.AppName, "Creating package purchase failed. Please try again.", "Ok");
                }
            }
        }

    }
}
