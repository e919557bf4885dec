/*
 * The constructor captures its arguments in LoadReferencesCommand, so every run loads the same
 * selection from DataStore, replaces References with the result and sets HasRef from its count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RadiologyMeasurements.Models;
using Xamarin.Forms;

namespace RadiologyMeasurements.ViewModels
{
    /// <summary>
    /// Loads the references of a measure when one is given, else those of the category.
    /// </summary>
    public class ReferenceViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty so bindings see no references before the first load; each load swaps in a
        /// new list rather than filling this one.
        /// </summary>
        public List<Reference> References { get; set; } = new List<Reference>();
        public Command LoadReferencesCommand { get; set; }

        bool hasRef;
        public bool HasRef
        {
            get { return hasRef; }
            set { SetProperty(ref hasRef, value); }
        }

        public ReferenceViewModel(long? ProcedureId, long? MeasureId = null, bool Male = false, bool Female = false, bool Child = false)
        {
            LoadReferencesCommand = new Command(async () => await ExecuteLoadReferencesCommand(ProcedureId, MeasureId, Male, Female, Child));
        }

        async Task ExecuteLoadReferencesCommand(long? procedureId, long? measureId, bool male, bool female, bool child)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (measureId.HasValue)
                    References = await DataStore.LoadMeasureReferences(measureId.Value);
                else
                    References = await DataStore.LoadReferences(procedureId.HasValue ? new[] { procedureId.Value } : new long[0], male, female, child);

                // If either load throws, References and HasRef keep their earlier values.
                HasRef = References.Count > 0;
            }
            finally
            {
                // Reset in finally so a failed load does not leave IsBusy set, which would make
                // every later run return at once at the guard above.
                IsBusy = false;
            }
        }
    }
}
