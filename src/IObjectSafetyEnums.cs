/// <summary>
/// COM IObjectSafety option flags; combine with bitwise OR, e.g. 0x3.
/// </summary>
public class IObjectSafetyEnums
{
    public const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
    public const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
}
