/*
 * Holds the SQL templates that the data provider formats before running them. In each template {0}
 * takes the database name. The other numbered slots take a person id or parameter name, or extra
 * WHERE clauses, and the @startDate and @endDate names are bound as parameters.
 */
namespace GarvaNex.OnGuardDataProvider;

public static class Constants
{
    public const string GetAllPersonIds = "SELECT [ID] FROM [{0}].[dbo].[EMP] order by LASTCHANGED";

    public const string GetPerson =
        "SELECT LASTNAME,FIRSTNAME,MIDNAME,SSNO FROM [{0}].[dbo].[EMP] WHERE ID = {1}";

    public const string GetPhoto =
        "SELECT [LNL_BLOB] FROM [{0}].[dbo].[MMOBJS] WHERE EMPID = {1} AND [TYPE] = 0";

    /// <summary>
    /// Returns one row per employee with its latest change strictly inside the date range.
    /// </summary>
    public const string GetUpdObjs =
        "SELECT [ID], MAX([LASTCHANGED]) LASTCHANGED FROM [{0}].[dbo].[EMP] where [LASTCHANGED] > @startDate and [LASTCHANGED] < @endDate GROUP BY ID order by [LASTCHANGED]";

    public const string GetUpdBadges =
        "SELECT [EMPID] ID, MAX([LASTCHANGED]) LASTCHANGED FROM [{0}].[dbo].[BADGE] where [LASTCHANGED] > @startDate and [LASTCHANGED] < @endDate GROUP BY EMPID order by [LASTCHANGED]";

    public const string GetDeletedObjs =
        "SELECT ENTERVALUE,TIMESTAMP FROM [{0}].[dbo].ACCTRANS WHERE ACCTRANS_OBJECTID=13 and ACCTRANS_OPERATIONID = 7 AND TIMESTAMP > @startDate and TIMESTAMP < @endDate order by TIMESTAMP";

    /// <summary>
    /// Slots {2}–{4} take either an empty string or an "and ..." clause. Because of ORDER BY
    /// STATUS, TOP 1 returns the badge with the lowest status value.
    /// </summary>
    public const string GetBadge = @"SELECT TOP 1 ID FROM {0}.dbo.BADGE b WHERE b.EMPID = {1} {2} {3} {4} ORDER BY b.STATUS";
}
