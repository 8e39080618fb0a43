/*
 * One tip's title, text and image resource, with flags for iOS and Android display.
 */
namespace NORVEVIA.ObservationApi.Client.Core.TipsModels
{
    public class Tip
    {
        public bool IOS { get; set; }

        public bool Android { get; set; }

        public string Title { get; set; }

        public string FullText { get; set; }

        public string ImageResourceName { get; set; }
    }
}
