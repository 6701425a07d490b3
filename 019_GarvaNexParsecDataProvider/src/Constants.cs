/*
 * Holds the SQL text and the transaction type codes that the data provider runs against its person
 * and transaction-log databases. The code table's values are joined into the IN list of the change
 * query.
 */
using System.Collections.Generic;

namespace GarvaNex.ParsecDataProvider;

public static class Constants
{
    /// <summary>
    /// GetChanges joins only the values, comma-separated, into the {0} slot of GetUpdObjs. The
    /// names are not read by the shown code.
    /// </summary>
    public static readonly Dictionary<string, int> Transactions = new()
    {
        { "CreatePerson", 394546 },
        { "UpdatePerson", 394547 },
        { "DeletePerson", 394548 },
        { "CreateIdent", 394585 },
        { "UpdateIdent", 394586 },
        // Фото
        { "UpdatePhoto", 2491750 }
    };


    public const string GetAllPersonIds = "SELECT [PERS_ID] FROM [PERSON]";

    /// <summary>
    /// {1} and {2} take UTC times as "yyyy-MM-dd HH:mm:ss", and both bounds are exclusive. The
    /// query returns one row per USR_ID with its latest TRAN_DATE.
    /// </summary>
    public const string GetUpdObjs =
        "SELECT [USR_ID], MAX(TRAN_DATE) UPDATED FROM [TRANSLOG] WHERE TRANTYPE_ID in ({0}) AND TRAN_DATE > '{1}' AND TRAN_DATE < '{2}' GROUP BY USR_ID order by MAX(TRAN_DATE)";

    public const string GetPerData = "SELECT [LAST_NAME],[FIRST_NAME],[MIDDLE_NAME],[TAB_NUM] FROM [PERSON] WHERE PERS_ID = @personId";

    public const string GetPhoto = "SELECT [PHOTO] FROM [PERSON] WHERE PERS_ID = @personId";

    /// <summary>
    /// GetCardNumber runs this with ExecuteScalar, so only the first CODE returned counts.
    /// </summary>
    public const string GetCardWithoutType = "SELECT [CODE]  FROM [IDENTIFIER] WHERE PERS_ID = @personId ";

    public const string GetCardWithType =
        "SELECT [CODE]  FROM [IDENTIFIER] WHERE PERS_ID = @personId AND IDENTIFTYPE_ID = @identifTypeId";
}
