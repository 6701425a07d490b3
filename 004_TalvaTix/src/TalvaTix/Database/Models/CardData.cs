/*
 * One card number of a user, as read from the cards table.
 */
namespace TalvaTix.Database.Models;

public class CardData
{
    public string Number { get; set; } = string.Empty;
}
