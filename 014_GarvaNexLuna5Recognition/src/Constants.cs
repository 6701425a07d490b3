/*
 * Relative request paths for the service; {0}, {1} and {2} are composite-format slots that
 * string.Format fills by position.
 */
namespace GarvaNex.Luna5Recognition;
public static class Constants
{
    public const string Detector = "/detector";

    public const string Extractor = "/extractor";

    public const string Events = "/handlers/{0}/events?source={1}";

    public const string Face = "/faces/{0}";

    public const string Faces = "/faces";

    public const string Sample = "/samples/{0}";

    /// <summary>
    /// Slots in order: list id, page size, page number.
    /// </summary>
    public const string FacesWithFilters = "/faces?list_id={0}&page_size={1}&page={2}";

    public const string FacesCount = "/faces/count?list_id={0}";

    public const string Matcher = "/matcher";
}
