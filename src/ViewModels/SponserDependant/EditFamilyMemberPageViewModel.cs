using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZenteTo.Views.SponserDependant;

namespace ZenteTo.ViewModels.SponserDependant
{
    /// <summary>
    /// The family member edit form: the member's fields, the gender and relation choices, and the
    /// events by which the page shows an error and moves focus to the section at fault.
    /// </summary>
    public class EditFamilyMemberPageViewModel : BaseViewModel
    {
        public event Action<string, bool> Error;
        public event Action<View> ValidationErrorObject;

        public FamilyMemberForm Patient { get; set; } = new FamilyMemberForm();

        public List<string> GenderList { get; } = new List<string> { "Male", "Female" };

        string _selectedGender;
        public string SelectedGender
        {
            get => _selectedGender;
            set => SetProperty(ref _selectedGender, value);
        }

        public List<Relation> RelationsList { get; } = new List<Relation>
        {
            new Relation { Name = "Son" },
            new Relation { Name = "Daughter" },
            new Relation { Name = "Father" },
            new Relation { Name = "Mother" },
            new Relation { Name = "Grand Father" },
            new Relation { Name = "Grand Mother" },
            new Relation { Name = "Brother" },
            new Relation { Name = "Sister" }
        };
    }
}
