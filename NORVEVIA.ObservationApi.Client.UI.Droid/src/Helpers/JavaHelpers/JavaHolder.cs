namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;

/// <summary>
/// Extends Java.Lang.Object so a .NET object can be stored where only Java objects are accepted,
/// such as a Bundle.
/// </summary>
public class JavaHolder: Java.Lang.Object
{
    /// <summary>
    /// Instance is the .NET object that we can pass around the Jave world
    /// </summary>
    public readonly object Instance;

    /// <summary>
    /// Creates a new Java wrapper around the .NET Instance
    /// </summary>
    public JavaHolder(object instance)
    {
        Instance = instance;
    }
}
