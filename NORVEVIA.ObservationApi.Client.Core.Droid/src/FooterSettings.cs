/*
 * Footer options: shown by default, plus the property ids selected for it.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public class FooterSettings
    {
        public bool ShowFooter { get; set; } = true;
        public string[] SelectedPropertyIds { get; set; }
    }
}
