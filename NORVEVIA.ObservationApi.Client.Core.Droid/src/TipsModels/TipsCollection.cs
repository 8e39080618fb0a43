/*
 * Root object of a tips JSON file: the list of tips.
 */
namespace NORVEVIA.ObservationApi.Client.Core.TipsModels
{
    using System.Collections.Generic;

    public class TipsCollection
    {
        public List<Tip> Tips { get; set; }
    }
}
