/*
 * A user's photo bytes; null when there is no row or the value is NULL.
 */
namespace TalvaTix.Database.Models;

public class PhotoData
{
    public byte[]? Photo { get; set; }
}
