/*
 * Holds the storage URL and stand type, and validation rejects null or empty values.
 */
using System.ComponentModel.DataAnnotations;

namespace GarvaNex.ReplicatorTest.Service.Model;

public class StorageSettings
{
    [Required(AllowEmptyStrings = false)]
    public string Url { get; set; } = null!;

    [Required(AllowEmptyStrings = false)]
    public string StandType { get; set; } = null!;
}
