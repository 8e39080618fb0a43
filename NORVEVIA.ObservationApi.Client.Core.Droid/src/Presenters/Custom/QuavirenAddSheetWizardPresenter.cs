/*
 * Customises the add-sheet wizard with its own field lists. The detail step asks only for a
 * required date. The summary holds trial, location, date and, unless location owners are skipped,
 * location owner, all required.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using System;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters.Custom
{
    /// <summary>
    /// This is an example to show how the AddSheetWizardPresenter can easily be 
    /// customized to alter its behaviour regarding creating a sheet
    /// </summary>
    public class QuavirenAddSheetWizardPresenter : AddSheetWizardPresenter
    {
        public QuavirenAddSheetWizardPresenter(string contextId) : base(contextId)
        {

        }

        /// <summary>
        /// The detail list has a single field, and it carries Position 1 rather than 0.
        /// </summary>
        public override List<AddSheetField> CreateSheetDetailFields()
        {
            return new List<AddSheetField>()
            {
                new AddSheetField
                {
                    FieldType = AddSheetField.Type.Date,
                    Required = true,
                    Position = 1
                }
            };
        }

        public override List<AddSheetField> CreateSheetSummaryFields()
        {
            // The Position values 0, 2 and 3 leave slot 1 free for the optional location owner
            // field added below.
            var fields = new List<AddSheetField>()
            {
                new AddSheetField
                {
                    FieldType = AddSheetField.Type.Trial,
                    Required = true,
                    Position = 0
                },
                new AddSheetField
                {
                    FieldType = AddSheetField.Type.Location,
                    Required = true,
                    Position = 2
                },
                new AddSheetField { 
                    FieldType = AddSheetField.Type.Date, 
                    Required = true,
                    Position = 3
                }
            };

            // The location owner field is appended last, so list order differs from Position
            // order. When _skipLocationOwners is true, the summary has three fields with positions
            // 0, 2 and 3.
            if (!_skipLocationOwners)
            {
                fields.Add(
                    new AddSheetField
                    {
                        FieldType = AddSheetField.Type.LocationOwner,
                        Required = true,
                        Position = 1
                    }
                );
            }

            return fields;
        }
    }
}
