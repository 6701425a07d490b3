using GarvaNex.Common.Interfaces;

namespace GarvaNex.Replicator.Tests;

/// <summary>
/// The three data providers against the SQL Server stand-in's seed data (stubs/SqlServer/schema.sql), with
/// Company empty, Visitors false, OnlyActiveBadges true and the card format pffffffffnnnnnnnnnnnnnnnnp.
/// </summary>
[Collection("Replicator")]
public class DataProviderTests
{
    private const string Ivan = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
    private const string Anna = "7a1b2c3d-0000-4000-8000-000000000002";

    private static void ChangesAreRefusedByTheLicence(IDataProvider provider, string module)
    {
        var ex = Assert.Throws<Exception>(() => provider.GetChanges(DateTime.Now.AddDays(-1), DateTime.Now));
        Assert.Equal($"License verification error. Module: {module}", ex.Message);
    }

    [Fact]
    public void BisAceReadsPeopleCardsAndPhotosThroughItsFilters()
    {
        var provider = new BisAceDataProvider.BisAceDataProvider();

        var ivan = provider.GetPersonInfo("P0001")!;
        Assert.Equal(("Petrov", "Ivan", "Ivanovich", "1001", "Acme", "Engineer"),
            (ivan.LastName, ivan.FirstName, ivan.MiddleName, ivan.SSNO, ivan.Department, ivan.JobTitle));
        // CODEDATA 007B3039: facility 007B = 123 and number 3039 = 12345, as a Wiegand 26 code with parity.
        Assert.Equal(("007B", "3039", "16146547"), (ivan.CardFacilityHex, ivan.CardNumberHex, ivan.CardNumber));
        // Anna's only card is inactive; P0003 is a visitor, P0004 inactive, P9999 unknown.
        Assert.Null(provider.GetPersonInfo("P0002")!.CardNumber);
        Assert.Null(provider.GetPersonInfo("P0003"));
        Assert.Null(provider.GetPersonInfo("P0004"));
        Assert.Null(provider.GetPersonInfo("P9999"));

        Assert.Equal(8, provider.GetPersonPhoto("P0001")!.Width);
        Assert.Null(provider.GetPersonPhoto("P0002"));

        Assert.Equal(new[] { "P0001", "P0002" }, provider.GetAllPersonIds(false).Order());
        Assert.Equal(new[] { "P0001" }, provider.GetAllPersonIds(true));

        ChangesAreRefusedByTheLicence(provider, "HtBioBisFeature");
    }

    [Fact]
    public void OnGuardReadsEmployeesActiveBadgesAndPhotos()
    {
        var provider = new OnGuardDataProvider.OnGuardDataProvider();

        var ivan = provider.GetPersonInfo("1");
        Assert.Equal(("1", "Petrov", "Ivan", "Ivanovich", "1001"), (ivan.AcsPersonId, ivan.LastName, ivan.FirstName, ivan.MiddleName, ivan.SSNO));
        Assert.Equal(("12345", "3039"), (ivan.CardNumber, ivan.CardNumberHex));
        // Anna's badge is inactive; an unknown id gives an empty person.
        Assert.Null(provider.GetPersonInfo("2").CardNumber);
        Assert.Null(provider.GetPersonInfo("99").AcsPersonId);

        Assert.NotNull(provider.GetPersonPhoto("1"));
        Assert.Null(provider.GetPersonPhoto("2"));

        // Employees in LASTCHANGED order; with cards only, those with an active badge.
        Assert.Equal(new[] { "1", "2" }, provider.GetAllPersonIds(false));
        Assert.Equal(new[] { "1" }, provider.GetAllPersonIds(true));

        ChangesAreRefusedByTheLicence(provider, "HtBioOnGuardFeature");
    }

    [Fact]
    public void ParsecReadsPersonsIdentifiersAndPhotos()
    {
        var provider = new ParsecDataProvider.ParsecDataProvider();

        var ivan = provider.GetPersonInfo(Ivan);
        Assert.Equal(("Petrov", "Ivan", "Ivanovich", "1001"), (ivan.LastName, ivan.FirstName, ivan.MiddleName, ivan.SSNO));
        // Identifier F66073 is the Wiegand 26 code of card 12345: its 'n' bits.
        Assert.Equal(("12345", "3039"), (ivan.CardNumber, ivan.CardNumberHex));
        Assert.Equal("Smirnova", provider.GetPersonInfo(Anna).LastName);
        Assert.Null(provider.GetPersonInfo(Anna).CardNumber);
        Assert.Null(provider.GetPersonInfo(Guid.Empty.ToString()).AcsPersonId);

        Assert.NotNull(provider.GetPersonPhoto(Ivan.ToUpperInvariant()));
        Assert.Null(provider.GetPersonPhoto(Anna));

        Assert.Equal(new[] { Ivan, Anna }, provider.GetAllPersonIds(false).Order());
        Assert.Equal(new[] { Ivan }, provider.GetAllPersonIds(true));

        ChangesAreRefusedByTheLicence(provider, "HtBioParsecFeature");
    }
}
