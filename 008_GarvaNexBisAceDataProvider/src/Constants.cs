/*
 * Holds the SQL texts the data provider runs against the bsuser schema, plus the list of PERSONS
 * columns allowed for the person field filter. The queries take their values through parameters
 * (@from, @to, @persid, @company, @visitors, @with_cards_only); only GetPersonFieldValue receives
 * a column name through string formatting.
 */
using System.Collections.Generic;

namespace GarvaNex.BisAceDataProvider;

public static class Constants
{
	public const string GetPersonPhoto = """
                                             SELECT TOP 1 [IMAGE]
                                             FROM [bsuser].[PHOTOS]
                                             WHERE [PERSID] = @persid
            """;

    /// <summary>
    /// A person's last change is the latest of its own row date and its newest card, photo and
    /// visitor dates. Each row date falls back from deleted to updated to created, and MAX over the
    /// VALUES list skips NULLs, so a person with no cards or photos still gets a date.
    /// </summary>
    public const string GetChanges = """
		
		select  
		  PERSID,
		  LASTCHANGE
		from 
		(
			select 
			PERSID,
			PERSCLASS,
			COMPANYID,
			( select max(v) from 
				(values (LASTCHANGED), (LAST_CARD), (LAST_PHOTO), (LAST_VISITOR) ) as value(v)
			) [LASTCHANGE]
			from
			(
				select 
				 PERSID,
				 PERSCLASS,
				 COMPANYID,
				 ISNULL( DATEDELETED, ISNULL( DATEUPDATED, DATECREATED ) ) LASTCHANGED,
				 (
					SELECT MAX( LASTCHANGED ) LASTCHANGED FROM
					(
						select 
							ISNULL( DATEDELETED, ISNULL( DATEUPDATED, DATECREATED ) ) LASTCHANGED
						from [bsuser].CARDS C where C.PERSID = P.PERSID
					) T
				  ) LAST_CARD,
				 (
					SELECT MAX( LASTCHANGED ) LASTCHANGED FROM
					(
						select
							ISNULL( DATEUPDATED, DATECREATED ) LASTCHANGED
						from [bsuser].PHOTOS PH where PH.PERSID = P.PERSID 
					) TNtc
				  ) LAST_PHOTO,
				 (
					SELECT MAX( LASTCHANGED ) LASTCHANGED FROM
					(
						select 
							ISNULL( DATEUPDATED, DATECREATED ) LASTCHANGED
						from [bsuser].VISITORS V where V.PERSID = P.PERSID
					) T
				  ) LAST_VISITOR
				from acedb.bsuser.PERSONS P
			) PP
		) D
		WHERE 
		 [LASTCHANGE] > @from AND [LASTCHANGE] < @to
		""";

	
	public const string GetPerson = """
		SELECT
		P.[PERSID],
		P.[COMPANYID],
		P.[GRADE],
		P.[LASTNAME],
		P.[FIRSTNAME],
		P.[ADDITIONALLASTNAME],
		P.[PERSNO],
		P.[STATUS],
		C.[CARDNO],
		C.[CODEDATA],
		cm.NAME COMPANY
		FROM [bsuser].[PERSONS] P 
		LEFT JOIN (
			SELECT TOP 1
			[PERSID]
			,[CARDNO]
			,[CODEDATA]
			,[STATUS]
			FROM [bsuser].CARDS
			WHERE ([PERSID] = @persid) AND ([STATUS] = 1)
		) C
		ON P.PERSID = C.PERSID
		left join bsuser.COMPANIES cm on cm.COMPANYID = p.COMPANYID
		WHERE 
			P.[PERSID] = @persid and p.STATUS = 1
			and ( @visitors = 1 OR PERSCLASS = 'E' )
			and ( @company = '' OR cm.NAME = @company )
		""";

    /// <summary>
    /// {0} is replaced by a column name from GetPersonFields before execution.
    /// </summary>
    public const string GetPersonFieldValue = """
		select {0} from bsuser.Persons where persid = @persid
		""";
	
	public const string GetAllPersonIds = """
		select persid from
		(
			select 
			PERSID,
			PERSCLASS,
			P.STATUS,
			cm.NAME COMPANY,
			(SELECT TOP 1  CARDID FROM [bsuser].CARDS C WHERE C.PERSID = P.PERSID and C.STATUS = 1 ) CARDID
			from bsuser.PERSONS p
			left join bsuser.COMPANIES cm on cm.COMPANYID = p.COMPANYID
			) T
		WHERE 
			status = 1 and ( @visitors = 1 OR PERSCLASS = 'E' )
			and ( @company = '' OR COMPANY = @company )
			and (@with_cards_only = 0 OR not CARDID is null )
		""";

    /// <summary>
    /// Builds a new list on each call; a configured PersonFieldName that is not in it turns the
    /// field filter off.
    /// </summary>
    public static List<string> GetPersonFields()
    {
        return new List<string>
        {
            "PERSNO", "STREETHOUSENO", "ZIPCODE", "CITY", "PHONEPRIVATE", "MAIDENNAME",
            "GRADE", "NATIONALITY", "COUNTRY", "REASONSTAY", "ATTENDANT", "REMARK", "IDTYPE",
            "IDNUMBER", "EMAIL", "CITYOFBIRTH", "PHONEMOBILE", "PHONEOFFICE", "PHONEOTHER",
            "FAXPRIVATE", "FAXOFFICE", "WEBPAGEURL", "DEPARTMENT", "COSTCENTRE", "CENTRALOFFICE",
            "JOB", "NUMBERPLATE"
        };
    }
}
