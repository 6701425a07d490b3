/*
 * Reads person details, photos, badge numbers and change lists from the SQL Server database named
 * by the "DbName" setting. Each method opens its own connection through GetConnectionString and
 * formats a Constants template with that name, binding person ids as the @personId parameter.
 * GetChanges merges person edits, badge edits and deletion audit rows into one entry per person,
 * keeping the latest timestamp. Card numbers come from GetCardNumber, whose badge query receives
 * optional status, type and access-level clauses built from configuration.
 */
using Microsoft.Data.SqlClient;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using SkiaSharp;

namespace GarvaNex.OnGuardDataProvider;

public class OnGuardDataProvider : IDataProvider
{
    /// <summary>
    /// Written to only by GetChanges.
    /// </summary>
    private readonly Logger _logger = new("DataProvider");

    public PersonInfo GetPersonInfo(string personId)
    {
        // An empty id or an id with no EMP row yields a default PersonInfo rather than null.
        var info = new PersonInfo();
        if (string.IsNullOrEmpty(personId))
            return info;
        using (var con = new SqlConnection(GetConnectionString()))
        {
            con.Open();
            using (var cmd = con.CreateCommand())
            {
                // {1} receives the parameter name, so the id is bound as @personId instead of
                // being spliced into the SQL text.
                cmd.CommandText = string.Format(Constants.GetPerson, Configuration.GetValue("DbName"), "@personId");
                cmd.Parameters.AddWithValue("personId", personId);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        info.AcsPersonId = personId;
                        info.LastName = reader["LASTNAME"].ToString() ?? string.Empty;
                        info.FirstName = reader["FIRSTNAME"].ToString() ?? string.Empty;
                        info.MiddleName = reader["MIDNAME"].ToString() ?? string.Empty;
                        info.SSNO = reader["SSNO"].ToString() ?? string.Empty;
                    }
                    else
                    {
                        // Returning here skips the badge lookup for a person who does not exist.
                        return info;
                    }
                }
            }
        }

        // Runs on a new connection after the first one is disposed; -1 means no badge passed the
        // configured filters.
        var cardNumber = GetCardNumber(personId);
        if (cardNumber != -1)
        {
            info.CardNumber = cardNumber.ToString();
            // For example, a card number of 1234 gives CardNumber "1234" and CardNumberHex "4D2".
            info.CardNumberHex = cardNumber.ToString("X");
            info.CardFacilityHex = null;
        }

        return info;
    }

    public SKImage? GetPersonPhoto(string personId)
    {
        // Stays null when no TYPE 0 row exists or its blob is DBNull.
        SKImage? result = null;
        byte[]? data = null;
        using (var con = new SqlConnection(GetConnectionString()))
        {
            con.Open();
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = string.Format(Constants.GetPhoto, Configuration.GetValue("DbName"), "@personId");
                cmd.Parameters.AddWithValue("personId", personId);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var value = reader["LNL_BLOB"];
                        // A DBNull value cannot be cast to byte[], so the cast would throw without
                        // this check.
                        if (value is not DBNull)
                        {
                            data = (byte[])value;
                        }
                    }

                    if (data != null)
                    {
                        result = SKImage.FromEncodedData(new MemoryStream(data));
                    }
                }
            }
        }

        return result;
    }

    public List<ChangeInfo> GetChanges(DateTime from, DateTime to)
    {
        // The license is checked before any database access; on failure the method logs and
        // throws, so callers never get partial results.
        if (!LicenseManager.GetLicenseInfo("HtBioOnGuardFeature").IsOk)
        {
            _logger.Write(LogType.Error, $"License verification error. Module: {"HtBioOnGuardFeature"}");
            throw new Exception("License verification error. Module: HtBioOnGuardFeature");
        }

        _logger.Write(LogType.Info, $"Get changes from {from} to {to}");
        // Keyed by person id across all three queries; each key keeps the entry with the latest
        // LastChanged.
        var result = new Dictionary<string, ChangeInfo>();
        using (var con = new SqlConnection(GetConnectionString()))
        {
            con.Open();
            using (var cmd = con.CreateCommand())
            {
                // Only {0} is formatted here; the dates are bound as parameters, and both range
                // ends are exclusive.
                cmd.CommandText = string.Format(Constants.GetUpdObjs, Configuration.GetValue("DbName"));
                cmd.Parameters.AddWithValue("startDate", from);
                cmd.Parameters.AddWithValue("endDate", to);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Convert.ToInt32 turns the ID into a plain decimal string, so keys match
                        // those produced by ParseEmpId (e.g. 42 → "42").
                        var item = new ChangeInfo
                        {
                            personId = Convert.ToInt32(reader["ID"]).ToString(),
                            LastChanged = reader.GetDateTime(1)
                        };
                        item.LastChanged.AddMilliseconds(-item.LastChanged.Millisecond);
                        if (result.ContainsKey(item.personId))
                        {
                            // With a strict less-than, an equal timestamp keeps the entry that was
                            // stored first.
                            if (result[item.personId].LastChanged < item.LastChanged)
                            {
                                result[item.personId] = item;
                            }
                        }
                        else
                        {
                            result.Add(item.personId, item);
                        }
                    }
                }
            }

            using (var cmd = con.CreateCommand())
            {
                // Badge changes are reported under the owning EMPID, so editing a badge marks its
                // person as changed.
                cmd.CommandText = string.Format(Constants.GetUpdBadges, Configuration.GetValue("DbName"));
                cmd.Parameters.AddWithValue("startDate", from);
                cmd.Parameters.AddWithValue("endDate", to);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new ChangeInfo
                        {
                            personId = Convert.ToInt32(reader["ID"]).ToString(),
                            LastChanged = reader.GetDateTime(1)
                        };
                        item.LastChanged.AddMilliseconds(-item.LastChanged.Millisecond);
                        if (result.ContainsKey(item.personId))
                        {
                            if (result[item.personId].LastChanged < item.LastChanged)
                            {
                                result[item.personId] = item;
                            }
                        }
                        else
                        {
                            result.Add(item.personId, item);
                        }
                    }
                }
            }

            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText =
                    string.Format(Constants.GetDeletedObjs, Configuration.GetValue("DbName"));
                cmd.Parameters.AddWithValue("startDate", from.ToUniversalTime());
                cmd.Parameters.AddWithValue("endDate", to.ToUniversalTime());
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new ChangeInfo();
                        var val = reader.GetString(0);
                        // An unparsable ENTERVALUE yields "", so all such rows collapse into one
                        // entry keyed by the empty string.
                        item.personId = ParseEmpId(val);
                        item.LastChanged = reader.GetDateTime(1).ToLocalTime();
                        item.LastChanged.AddMilliseconds(-item.LastChanged.Millisecond);
                        if (result.ContainsKey(item.personId))
                        {
                            if (result[item.personId].LastChanged < item.LastChanged)
                            {
                                result[item.personId] = item;
                            }
                        }
                        else
                        {
                            result.Add(item.personId, item);
                        }
                    }
                }
            }
        }

        // The count is of distinct persons, not of rows read.
        _logger.Write(LogType.Info, $"Fetched {result.Count} changes.");
        return new List<ChangeInfo>(result.Values);
    }

    private static string ParseEmpId(string data)
    {
        var result = string.Empty;
        string rePatern = Configuration.GetValue("ParseEmpidRegexp");
        // Group 1 of the configured pattern is taken as the id; when there is no match, Value is
        // empty and "" is returned.
        var id = System.Text.RegularExpressions.Regex.Match(data, rePatern).Groups[1].Value;
        if (!string.IsNullOrEmpty(id))
            result = Convert.ToInt64(id).ToString();
        return result;
    }

    private static long GetCardNumber(string personId)
    {
        // -1 is the "no badge" result checked by GetPersonInfo and GetAllPersonIds.
        long result = -1;
        // Each filter is either empty or an "and ..." clause appended to the WHERE condition in
        // the template's order.
        var sql = string.Format(Constants.GetBadge,
            Configuration.GetValue("DbName"),
            "@personId",
            GetBadgeStatusFilter(),
            GetBadgeTypeFilter(),
            GetAccessLevelFilter());
        using (var con = new SqlConnection(GetConnectionString()))
        {
            con.Open();
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("personId", personId);
                var id = cmd.ExecuteScalar();
                // ExecuteScalar returns null when no badge row matches, leaving -1.
                if (id != null)
                    result = Convert.ToInt64(id);
            }

            con.Close();
        }

        return result;
    }

    private static string GetBadgeTypeFilter()
    {
        // Only integers that survived parsing reach the SQL text; for example, "1,2" becomes "and
        // type in ( 1,2 )".
        var ids = GetParsedFilter(Configuration.GetValue("BadgeTypeFilter"));
        if (string.IsNullOrEmpty(ids))
            return ids;
        return string.Format("and type in ( {0} )", ids);
    }

    private static string GetAccessLevelFilter()
    {
        var ids = GetParsedFilter(Configuration.GetValue("AccessLevelFilter"));
        if (string.IsNullOrEmpty(ids))
            return ids;
        // The clause refers to alias b, so it depends on the GetBadge template naming BADGE as b.
        return string.Format(
            "and exists ( select * from badgelink l where l.badgekey = b.badgekey and l.ACCLVLID in ( {0} ) )",
            ids);
    }

    private static string GetBadgeStatusFilter()
    {
        // bool.Parse accepts only "true" or "false" (case-insensitive); any other setting throws.
        if (!bool.Parse(Configuration.GetValue("OnlyActiveBadges")))
            return string.Empty;
        return string.Format("and status = 1");
    }

    private static string GetParsedFilter(string filterRaw)
    {
        if (string.IsNullOrEmpty(filterRaw))
            return string.Empty;
        // Int32.Parse tolerates surrounding spaces and leading zeros, so " 3, 05" becomes "3,5";
        // an empty item such as a trailing comma throws FormatException.
        return String.Join(",", filterRaw.Split(',').Select(i => Int32.Parse(i)));
    }

    public List<string> GetAllPersonIds(bool replicateWithCardsOnly)
    {
        var result = new List<string>();
        using (var con = new SqlConnection(GetConnectionString()))
        {
            con.Open();
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = string.Format(Constants.GetAllPersonIds, Configuration.GetValue("DbName"));
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // With cards only, a person with no badge passing the filters (no card, as
                        // GetPersonInfo reads it) is left out.
                        if (!replicateWithCardsOnly || GetCardNumber(reader[0].ToString() ?? string.Empty) != -1)
                        {
                            result.Add(reader[0].ToString() ?? string.Empty);
                        }
                    }
                }
            }
        }

        return result;
    }

    public static string GetConnectionString()
    {
        // The configured template gets two values ({0} instance, {1} database) without a user, or
        // four when DbUser is set ({2} user, {3} password).
        if (string.IsNullOrEmpty(Configuration.GetValue("DbUser")))
        {
            return string.Format(Configuration.GetValue("DbConnectionString"),
                Configuration.GetValue("DbInstance"),
                Configuration.GetValue("DbName"));
        }

        return string.Format(Configuration.GetValue("DbConnectionString"),
            Configuration.GetValue("DbInstance"),
            Configuration.GetValue("DbName"),
            Configuration.GetValue("DbUser"),
            Configuration.GetValue("DbPassword"));
    }
}
