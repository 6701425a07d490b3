/*
 * Reads person, card, photo and change data from a SQL Server database and exposes it through
 * IDataProvider. Each public method opens its own connection from GetConnectionString, runs one
 * query text from Constants with parameters, and maps the rows, so no connection or reader is
 * shared between calls. GetChanges checks the license before querying. GetPersonInfo runs a second
 * query through CheckPersonFieldValue after loading the person, so a person who fails the
 * configured field filter comes back as null. The Company and Visitors settings narrow
 * GetPersonInfo and GetAllPersonIds in the same way.
 */
using Microsoft.Data.SqlClient;

using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;

using SkiaSharp;

using System;
using System.Collections.Generic;
using System.IO;

namespace GarvaNex.BisAceDataProvider
{
    public class BisAceDataProvider : IDataProvider
    {
        public List<ChangeInfo> GetChanges(DateTime from, DateTime to)
        {
			// Stops before any database work when the HtBioBisFeature license is not valid; the
			// error is logged and then thrown as a plain Exception.
			if( !LicenseManager.GetLicenseInfo( "HtBioBisFeature" ).IsOk )
			{
				_logger.Write(LogType.Error, "License verification error. Module: HtBioBisFeature");
				throw new Exception( "License verification error. Module: HtBioBisFeature" );
			}

			// The bounds are converted to UTC for the query, while each LastChanged read back is
			// converted to local time, so callers pass and receive local times.
			from = from.ToUniversalTime();
            to   = to.ToUniversalTime();

            _logger.Write( LogType.Debug, $"Get changes from {from} to {to}" );

            // Keyed by PERSID, so Add throws if the query ever yields the same person twice.
            Dictionary<string, ChangeInfo> changes = new();

            using ( SqlConnection connection = new( GetConnectionString() ) )
            {
                connection.Open();

                using ( SqlCommand command = connection.CreateCommand() )
                {
                    command.CommandText = string.Format(Constants.GetChanges);

					command.Parameters.AddWithValue( "from", from );
                    // The SQL compares with strict > and <, so a change stamped exactly at from or
                    // to is not returned.
                    command.Parameters.AddWithValue( "to"  , to );

                    using ( SqlDataReader reader = command.ExecuteReader() )
                    {
                        while ( reader.Read() )
                        {
                            // Column 1 is LASTCHANGE, the latest of the person, card, photo and
                            // visitor timestamps computed in the query.
                            ChangeInfo change = new()
                            {
                                personId    = reader[ "PERSID" ].ToString() ?? string.Empty,
                                LastChanged = reader.GetDateTime( 1 ).ToLocalTime()
                            };

                            changes.Add( change.personId, change );
                        }
                    }
                }
            }

            _logger.Write( LogType.Debug, $"Fetched {changes.Count} changes." );

            return new( changes.Values );
        }

        public PersonInfo? GetPersonInfo( string personId )
        {
            // Stays null when no row matches, for example for an inactive person, a person of
            // another class when visitors are off, or a person in a different company.
            PersonInfo? person = null;

            using ( SqlConnection connection = new( GetConnectionString() ) )
            {
                connection.Open();

                using ( SqlCommand command = connection.CreateCommand() )
                {
                    command.CommandText = Constants.GetPerson;

                    command.Parameters.AddWithValue( "persid", personId );
					command.Parameters.AddWithValue("company", Configuration.GetValue( "Company" ) );
					// The Visitors setting must parse as a boolean, or bool.Parse throws. An empty
					// Company setting turns off the company filter in the SQL.
					command.Parameters.AddWithValue("visitors", bool.Parse( Configuration.GetValue( "Visitors" )!) ? 1 : 0 );

					using ( SqlDataReader reader = command.ExecuteReader() )
                    {
                        while ( reader.Read() )
                        {
                            person = new()
                            {
                                AcsPersonId    = personId,
                                AdditionalData = string.Empty
                            };

                            // CODEDATA comes from the single active card joined in the query; when
                            // the person has no active card it is not a byte[], and the card
                            // fields stay unset.
                            byte[]? cardCode = reader[ "CODEDATA" ] as byte[];

                            if ( cardCode != null )
                            {
                                // The card bytes become an uppercase hex string split in half:
                                // bytes 01 02 03 04 give "01020304", facility "0102" and number
                                // "0304"; with an odd byte count the number half gets the extra
                                // character.
                                string cardHex = BitConverter.ToString( cardCode).Replace("-",string.Empty);
								person.CardFacilityHex = cardHex.Substring( 0, cardHex.Length / 2 );
                                person.CardNumberHex   = cardHex.Substring( cardHex.Length / 2,  cardHex.Length - cardHex.Length / 2 );
                                person.CardNumber      = GetCardCode(person.CardFacilityHex, person.CardNumberHex);
                            }

                            person.Department = reader[ "COMPANY" ].ToString()            ?? string.Empty;
						
							person.FirstName  = reader[ "FIRSTNAME" ].ToString()          ?? string.Empty;
                            person.JobTitle   = reader[ "GRADE" ].ToString()              ?? string.Empty;
                            person.LastName   = reader[ "LASTNAME" ].ToString()           ?? string.Empty;
                            person.MiddleName = reader[ "ADDITIONALLASTNAME" ].ToString() ?? string.Empty;
                            person.SSNO       = reader[ "PERSNO" ].ToString()             ?? string.Empty;
						}
                    }
                }
            }

            // Runs even when no person row was found; a failing field filter replaces the loaded
            // person with null.
            if ( !CheckPersonFieldValue( personId ) )
            {
                return null;
            }

            return person;
        }

        /// <summary>
        /// Returns true when the configured PersonFieldName is not an allowed column, which turns
        /// filtering off, or when that column's value for the person equals PersonFieldValue as
        /// text; returns false when no row matches.
        /// </summary>
        private static bool CheckPersonFieldValue( string personId )
        {
            bool result = false;
            var  fieldname = Configuration.GetValue("PersonFieldName");
            var  fieldvalue = Configuration.GetValue("PersonFieldValue");

            if ( !Constants.GetPersonFields().Contains( fieldname ) )
			{
				// фильтрацию по этому полю отключили
				return true;
            }

            using ( SqlConnection connection = new( GetConnectionString() ) )
            {
                connection.Open();

                using ( SqlCommand command = connection.CreateCommand() )
                {
                    // The column name is formatted into the SQL text rather than passed as a
                    // parameter; the allowlist check above is what limits it to known PERSONS
                    // columns.
                    command.CommandText = string.Format( Constants.GetPersonFieldValue, fieldname );

                    command.Parameters.AddWithValue( "persid", personId );

                    using ( SqlDataReader reader = command.ExecuteReader() )
                    {
                        while ( reader.Read() )
                        {
                            // Compared as strings with ordinal equality, so case and formatting
                            // must match what ToString gives for the column's value.
                            if ( fieldvalue!.Equals( reader[ 0 ].ToString() ) )
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return result;
        }
 
        /// <summary>
        /// Returns empty if either half is empty. Both halves are parsed as hex ("0102" → 258,
        /// "0304" → 772) and encoded with the DbCardFormat setting; that result is read as a string
        /// of binary digits and returned as decimal text.
        /// </summary>
        private static string GetCardCode( string cardFacilityHex, string cardNumberHex )
        {
            string result = string.Empty;

            if ( string.IsNullOrEmpty( cardFacilityHex ) || string.IsNullOrEmpty( cardNumberHex ) )
            {
                return result;
            }

            long facilityCode = Convert.ToInt64( cardFacilityHex, 16 );
            long cardNumber   = Convert.ToInt64( cardNumberHex, 16 );

            string encodedCardValue = CardFormatter.Encode( cardNumber, Configuration.GetValue( "DbCardFormat" )!, facilityCode );

            result = Convert.ToInt64( encodedCardValue, 2 ).ToString();

            return result;
        }

        /// <summary>
        /// Returns null when the person has no photo row; the query takes at most one row, so the
        /// loop decodes at most once.
        /// </summary>
        public SKImage? GetPersonPhoto( string personId )
		{
            SKImage? result = null;

            using ( SqlConnection connection = new( GetConnectionString() ) )
            {
                connection.Open();

                using ( SqlCommand command = connection.CreateCommand() )
                {
                    command.CommandText = Constants.GetPersonPhoto;

                    command.Parameters.AddWithValue( "persid", personId );

                    using ( SqlDataReader reader = command.ExecuteReader() )
                    {
                        while ( reader.Read() )
                        {
                            using ( MemoryStream photoStream = new( (byte[])reader.GetValue( 0 ) ) )
                            {
                                result = SKImage.FromEncodedData( photoStream );
                            }
                        }
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Lists the PERSIDs of active persons, narrowed by the same Visitors and Company settings
		/// as GetPersonInfo and, when replicateWithCardsOnly is true, to persons with an active
		/// card.
		/// </summary>
		public List<string> GetAllPersonIds(bool replicateWithCardsOnly)
		{
			List<string> ids = new();
			using (SqlConnection sqlConnection = new(GetConnectionString()))
			{
				sqlConnection.Open();
				using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
				{
					sqlCommand.CommandText = Constants.GetAllPersonIds;
					
					// если кэшировать только сотрудников с карточками
					sqlCommand.Parameters.AddWithValue("with_cards_only", replicateWithCardsOnly? 1 : 0);

					sqlCommand.Parameters.AddWithValue("company", Configuration.GetValue("Company"));
					sqlCommand.Parameters.AddWithValue("visitors", bool.Parse(Configuration.GetValue("Visitors")!) ? 1 : 0);

					using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
					{
						while (sqlDataReader.Read())
						{
							ids.Add(sqlDataReader[0].ToString()??string.Empty);
						}
					}
				}
			}
			return ids;
		}

		private static string GetConnectionString()
        {
            // DbConnectionString is a format template: placeholders {0} to {3} receive the
            // instance, the database name, the user and the password, in that order.
            return string.Format( Configuration.GetValue( "DbConnectionString" )!
                                , Configuration.GetValue( "DbInstance" )
                                , Configuration.GetValue( "DbDataName" )
                                , Configuration.GetValue( "DbUser" )
                                , Configuration.GetValue( "DbPassword" ) );
        }

        /// <summary>
        /// Instance logger used by GetChanges; the static helpers do not log.
        /// </summary>
        readonly Logger _logger = new( "DataProvider" );
    }
	
}
