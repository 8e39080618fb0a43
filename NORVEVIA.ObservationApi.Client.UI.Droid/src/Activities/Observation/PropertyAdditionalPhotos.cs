namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// The result contract of FullscreenPhotoActivity. A delete is reported as the result intent's
    /// action with the photo id as an extra, so the caller's presenter deletes the photo and its
    /// files. ObservationActivity and ContextInformationActivity compare against the same values
    /// written as literals, so they must not change.
    /// </summary>
    public static class PropertyAdditionalPhotos
    {
        public const string ActionDeletePhoto = "ActionDeletePhoto";
        public const string ExtrasPhotoId = "ExtrasPhotoId";
    }
}
