/*
 * Serves an IDataProvider consumer by reading people, their card numbers and photos, and the list
 * of people changed in a time window, all from SQL Server. Each method opens its own connection
 * from configuration values. Person data, cards and photos come from the data database, and
 * changes come from the transaction database. GetCardNumber is shared: GetAllPersonIds uses it to
 * filter and GetPersonInfo uses it to fill the card fields. It turns the stored hex code into a
 * number by cutting out the bit span that DbCardFormat marks. GetChanges throws unless the license
 * check passes first.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;

namespace GarvaNex.ParsecDataProvider
{
    

    public class ParsecDataProvider : IDataProvider
    {
        private readonly Logger _logger = new("DataProvider");

        /// <summary>
        /// When filtering, each row triggers a GetCardNumber call, which opens one more connection
        /// while this reader is still open.
        /// </summary>
        public List<string> GetAllPersonIds(bool replicateWithCardsOnly)
        {
            var personIds = new List<string>();
            using (var conn = new SqlConnection(GetDataConnectionString()))
            {
                conn.Open();
                using var command = conn.CreateCommand();
                command.CommandText = Constants.GetAllPersonIds;      
                using var reader = command.ExecuteReader();
                while (reader.Read())
                    // With cards only, a person with no identifier (no card, as GetPersonInfo reads it) is left out.
                    if (!replicateWithCardsOnly || GetCardNumber(reader[0].ToString() ?? string.Empty) != -1)
                        personIds.Add(reader[0].ToString() ?? string.Empty);
            }
            return personIds;
        }

        /// <summary>
        /// Callers pass times in either kind. Both bounds are converted to UTC for the query, and
        /// each result's LastChanged is converted back to local time.
        /// </summary>
        public List<ChangeInfo> GetChanges(DateTime from, DateTime to)
        {
            if (!LicenseManager.GetLicenseInfo("HtBioParsecFeature").IsOk)
            {
                _logger.Write(LogType.Error,
                    $"License verification error. Module: {"HtBioParsecFeature"}", logToServer: true);
                throw new Exception("License verification error. Module: HtBioParsecFeature");
            }

            _logger.Write(LogType.Info, $"Get changes from {from} to {to}", logToServer: true);
            // Keyed by the person id string, so each person appears at most once in the returned
            // list.
            var changes = new Dictionary<string, ChangeInfo>();

            using (var conn = new SqlConnection(GetTransConnectionString()))
            {
                conn.Open();
                using var command = conn.CreateCommand();
                command.CommandText =
                    string.Format(Constants.GetUpdObjs, string.Join(",", Constants.Transactions.Values), from.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                                  to.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // GetGuid requires USR_ID to be a uniqueidentifier column. Its string form
                    // becomes the person id.
                    var change = new ChangeInfo
                    {
                        personId = reader.GetGuid(0).ToString(), LastChanged = reader.GetDateTime(1).ToLocalTime()
                    };
                    // If a key repeats, the later date wins. For example, a held 10:00 entry is
                    // replaced by 10:05, but 09:00 leaves it unchanged.
                    if (changes.ContainsKey(change.personId))
                    {
                        if (changes[change.personId].LastChanged < change.LastChanged)
                            changes[change.personId] = change;
                    }
                    else
                        changes.Add(change.personId, change);
                }
            }

            _logger.Write(LogType.Info, $"Fetched {changes.Count} changes.", logToServer: true);
            return new List<ChangeInfo>(changes.Values);
        }

        /// <summary>
        /// Returns an empty PersonInfo for an empty id or an id with no PERSON row. If the person
        /// has no card, the card fields are left at their defaults.
        /// </summary>
        public PersonInfo GetPersonInfo(string personId)
        {
            var person = new PersonInfo();
            if (string.IsNullOrEmpty(personId))
                return person;

            using (var conn = new SqlConnection(GetDataConnectionString()))
            {
                conn.Open();
                using var command = conn.CreateCommand();
                command.CommandText = Constants.GetPerData;
                command.Parameters.AddWithValue("@personId", personId);
                using var reader = command.ExecuteReader();
                if (reader.Read())
                {
                    person.AcsPersonId = personId;
                    person.LastName = reader["LAST_NAME"].ToString() ?? string.Empty;
                    person.FirstName = reader["FIRST_NAME"].ToString() ?? string.Empty;
                    person.MiddleName = reader["MIDDLE_NAME"].ToString() ?? string.Empty;
                    person.SSNO = reader["TAB_NUM"].ToString() ?? string.Empty;
                }
                else
                    return person;
            }

            // Runs after the first connection is closed, using a separate connection inside
            // GetCardNumber.
            var number = GetCardNumber(personId);
            if (number != -1)
            {
                person.CardNumber = number.ToString();
                // Both fields come from the same extracted number. For example, 4660 gives "4660"
                // and "1234".
                person.CardNumberHex = number.ToString("X");
                person.CardFacilityHex = null;
            }

            return person;
        }


        /// <summary>
        /// Returns null when there is no row or PHOTO is NULL. Otherwise the stored bytes are
        /// decoded as an encoded image.
        /// </summary>
        public SKImage? GetPersonPhoto(string personId)
        {
            SKImage? photo = null;
            byte[]? photoByte = null;

            using (var conn = new SqlConnection(GetDataConnectionString()))
            {
                conn.Open();
                using var command = conn.CreateCommand();
                command.CommandText = Constants.GetPhoto;
                command.Parameters.AddWithValue("@personId", (object?)personId ?? DBNull.Value);
                using var reader = command.ExecuteReader();
                if (reader.Read() && !reader.IsDBNull(0))
                    photoByte = (byte[])reader["PHOTO"];
                if (photoByte != null)
                    photo = SKImage.FromEncodedData(new MemoryStream(photoByte));
            }

            return photo;
        }

        /// <summary>
        /// Returns -1 when no identifier row exists. When IdentifTypeId is configured, only
        /// identifiers of that type are considered.
        /// </summary>
        private static long GetCardNumber(string personId)
        {
            var result = -1L;

            var identifTypeId = Configuration.GetValue("IdentifTypeId");
            var cardFormat = Configuration.GetValue("DbCardFormat");

            var sql = string.IsNullOrEmpty(identifTypeId)
                ? Constants.GetCardWithoutType
                : Constants.GetCardWithType;

            using (var conn = new SqlConnection(GetDataConnectionString()))
            {
                conn.Open();
                using var command = conn.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@personId", (object?)personId ?? DBNull.Value);
                if (!string.IsNullOrEmpty(identifTypeId))
                    command.Parameters.AddWithValue("@identifTypeId", identifTypeId);
                var data = command.ExecuteScalar();
                if (data != null)
                {
                    // Worked example: with format "ffffffffnnnnnnnnnnnnnnnn" and code "0A1234",
                    // the bits padded to 24 are 000010100001001000110100. Positions 8–23 give
                    // 0001001000110100, which is 4660. Characters other than 'n' only mark bits to
                    // skip.
                    var bits = Convert.ToString(Convert.ToInt64(data.ToString() ?? string.Empty, 16), 2)
                        .PadLeft(cardFormat.Length, '0');
                    var iStart = cardFormat.IndexOf('n');
                    var iEnd = cardFormat.LastIndexOf('n');
                    result = Convert.ToInt64(bits.Substring(iStart, iEnd - iStart + 1), 2);
                }
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// DbConnectionString is a format string. Without DbUser, only {0} (instance) and {1}
        /// (database) are filled. With DbUser, {2} takes the user and {3} the password.
        /// </summary>
        public static string GetDataConnectionString()
        {
            return string.IsNullOrEmpty(Configuration.GetValue("DbUser"))
                ? string.Format(Configuration.GetValue("DbConnectionString"), Configuration.GetValue("DbInstance"),
                                Configuration.GetValue("DbName"))
                : string.Format(Configuration.GetValue("DbConnectionString"), Configuration.GetValue("DbInstance"),
                                Configuration.GetValue("DbName"), Configuration.GetValue("DbUser"),
                                Configuration.GetValue("DbPassword"));
        }

        /// <summary>
        /// Identical to GetDataConnectionString except that it uses the DbTransName database.
        /// GetChanges reads the transaction log through it.
        /// </summary>
        public static string GetTransConnectionString()
        {
            return string.IsNullOrEmpty(Configuration.GetValue("DbUser"))
                ? string.Format(Configuration.GetValue("DbConnectionString"), Configuration.GetValue("DbInstance"),
                                Configuration.GetValue("DbTransName"))
                : string.Format(Configuration.GetValue("DbConnectionString"), Configuration.GetValue("DbInstance"),
                                Configuration.GetValue("DbTransName"), Configuration.GetValue("DbUser"),
                                Configuration.GetValue("DbPassword"));
        }
    }
}
