namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    /// <summary>
    /// Describes one input field of the add-sheet form: which field it is, whether it must be
    /// filled and where it is placed.
    /// </summary>
    public class AddSheetField
    {
        /// <summary>
        /// The explicit numeric values keep each field's number fixed even if members are
        /// reordered.
        /// </summary>
        public enum Type
        {
            Trial = 0,
            DisplayName = 1,
            Date = 2,
            Location = 3,
            LocationOwner = 4,
            DeleteButton = 5,
            Description = 6
        }

        public Type FieldType { get; set; }

        public bool Required { get; set; }

        public int Position { get; set; }
    }
}
