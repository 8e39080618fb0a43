using System;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters.Custom
{
    /// <summary>
    /// An example to show how a single presenter can be rewritten customer wide
    /// by simply registering the new presenter in  <see cref="ObservationSheetsPresenter.CreatePresenter"/> 
    /// </summary>
    public class DalmeliaSheetDetailsPresenter : SheetDetailsPresenter
    {
        public DalmeliaSheetDetailsPresenter(string contextId) : base(contextId)
        {

        }

        protected override List<AddSheetField> CreateFields()
        {
            // The sheet details show only the name, description and date. None of these fields
            // sets Required.
            return new List<AddSheetField>() {
                new AddSheetField { FieldType = AddSheetField.Type.DisplayName, Position = 0 },
                new AddSheetField { FieldType = AddSheetField.Type.Description, Position = 1 },
                new AddSheetField { FieldType = AddSheetField.Type.Date, Position = 2 },
            };
        }
    }
}
