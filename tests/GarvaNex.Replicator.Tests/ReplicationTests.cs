/*
 * Tests the Replicator Worker's replication steps against the BisAce seed data and the face
 * recognition emulator, reaching its private fields and methods through the fixture's helpers.
 * Each test builds a Worker with StartWorker, which empties the replicator database first. It then
 * either runs the Update or CheckConnection loop with a token and waits for an outcome, or calls
 * ProcessChanges directly with a hand-made change list. Relations between data provider ids, face
 * recognition ids and card numbers are read back through DatabaseService. ACS rows changed for a
 * test are put back in a finally block before the Worker is stopped.
 */
using System.Reflection;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models.Database;
using GarvaNex.Common.Services;
using iMon.Provider.Common;
using SkiaSharp;
using static GarvaNex.Replicator.Tests.ReplicatorFixture;
using FaceRecognition = GarvaNex.FaceRecognitionEmulator.FaceRecognitionEmulator;

namespace GarvaNex.Replicator.Tests;

/// <summary>
/// The Worker as the service starts it (BisAce data provider, the face recognition emulator, RequirePhoto and
/// CheckIntegrity on). The licence stand-in refuses, so StartAsync stops at the data provider's licence check;
/// each test then goes on from behind that check: the Worker's licence flag and the face recognition it
/// would have loaded next are set, and its update loop or change processing is called.
/// </summary>
[Collection("Replicator")]
public class ReplicationTests(ReplicatorFixture fixture)
{
    /// <summary>
    /// Dropping the replicator database gives every test no relations and no checkpoint to start
    /// from. The licence flag and face recognition are set after StartAsync, because StartAsync
    /// stops at the licence check before it reaches them.
    /// </summary>
    private static async Task<(Worker, FaceRecognition)> StartWorker()
    {
        using (var db = new DatabaseContext())
        {
            await db.Database.EnsureDeletedAsync();
        }
        var worker = new Worker(new Logger("Replicator"));
        await worker.StartAsync(CancellationToken.None);
        var faceRecognition = new FaceRecognition();
        SetField(worker, "_isLicenseOk", true);
        SetField(worker, "_faceRecognition", faceRecognition);
        return (worker, faceRecognition);
    }

    /// <summary>
    /// Makes a person look already replicated: a face recognition person with no photo, and a
    /// relation tying it to the data provider id and the given card.
    /// </summary>
    private static async Task<string> Replicated(FaceRecognition faceRecognition, string personId, string card)
    {
        var faceId = await faceRecognition.CreatePerson(new PersonInfo { AcsPersonId = personId }, null!);
        using var db = new DatabaseService();
        await db.UpdateRelations([new PersonRelation { DataProviderId = personId, FaceRecognitionId = faceId, CardNum = card }]);
        return faceId;
    }

    [Fact]
    public async Task InitialSyncCopiesPeopleWithPhotosAndTheWatcherFindsTheirCards()
    {
        var (worker, faceRecognition) = await StartWorker();
        // A face recognition person that no relation knows, for the integrity check to remove.
        var stranger = await faceRecognition.CreatePerson(new PersonInfo(), null!);
        using var cts = new CancellationTokenSource();
        // Update is started and not awaited; it keeps running until the token is cancelled.
        var update = Call(worker, "Update", cts.Token);
        try
        {
            // P0001 has a photo and is copied; P0002 has none and is skipped; the integrity check then
            // deletes the face recognition person that no relation knows.
            Assert.True(WaitFor(() => new DatabaseService().HasRecords() && faceRecognition.GetPersonsCount().Result == 1));
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
            cts.Cancel();
        }

        // Only P0001 remains, under a new id, since the stranger was deleted.
        var faceId = Assert.Single(await faceRecognition.GetAllPersonIds());
        Assert.NotEqual(stranger, faceId);
        Assert.Equal("Petrov", (await faceRecognition.GetPerson(faceId)).LastName);
        using var db = new DatabaseService();
        Assert.Equal(faceId, await db.SelectFaceRecognitionIdByDataProviderId("P0001"));
        Assert.Null(await db.SelectFaceRecognitionIdByDataProviderId("P0002"));
        // The checkpoint is the start of the window, one update interval back.
        Assert.InRange(await db.GetLastUpdateTime(), DateTime.Now.AddSeconds(-3660), DateTime.Now.AddSeconds(-3540));
        // The Watcher's lookups: the card read at the door, and the card of a recognised face.
        Assert.Equal(faceId, await db.SelectFaceRecognitionIdByCardNum("16146547"));
        // 16146547 is the card number BisAce reports for P0001, so the relation stores the
        // provider's decimal card number.
        Assert.Equal("16146547", await db.SelectCard(faceId));
    }

    /// <summary>
    /// The face recognition emulator behind a proxy that keeps the photos CreatePerson is given and can fail
    /// its first CreatePerson, as an unreachable face recognition server would.
    /// </summary>
    public class FaceRecognitionProxy : DispatchProxy
    {
        /// <summary>
        /// Calls that are not intercepted below are passed on to this emulator.
        /// </summary>
        public FaceRecognition Inner { get; } = new();
        public List<SKImage?> Photos { get; } = new();
        public bool FailFirstCreate { get; set; }

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method!.Name == "CreatePerson")
            {
                // The photo is kept before the failure check, so a failed call is recorded too.
                Photos.Add((SKImage?)args![1]);
                if (FailFirstCreate)
                {
                    // The flag is cleared before throwing, so only the first CreatePerson fails.
                    FailFirstCreate = false;
                    throw new InvalidOperationException("Face recognition unavailable");
                }
            }
            return method.Invoke(Inner, args);
        }
    }

    [Fact]
    public async Task InitialSyncThatFailedPartwayIsRepeatedWhole()
    {
        var (worker, _) = await StartWorker();
        // DispatchProxy.Create returns an instance of FaceRecognitionProxy that implements
        // IFaceRecognition, which is why the cast that sets its flag works.
        var faceRecognition = DispatchProxy.Create<IFaceRecognition, FaceRecognitionProxy>();
        ((FaceRecognitionProxy)faceRecognition).FailFirstCreate = true;
        SetField(worker, "_faceRecognition", faceRecognition);
        // A short update interval lets the repeated sync run within the ten-second wait below.
        SetField(worker, "_updateInterval", 1);
        using var cts = new CancellationTokenSource();
        var update = Call(worker, "Update", cts.Token);
        try
        {
            // The wait ends once the repeated sync has written relations, and P0001's relation is
            // then checked below.
            Assert.True(WaitFor(() => new DatabaseService().HasRecords(), 10000));
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
            cts.Cancel();
        }

        using var db = new DatabaseService();
        Assert.NotNull(await db.SelectFaceRecognitionIdByDataProviderId("P0001"));
    }

    [Fact]
    public async Task WithoutRequirePhotoThePhotoIsStillCopied()
    {
        var (worker, _) = await StartWorker();
        var faceRecognition = DispatchProxy.Create<IFaceRecognition, FaceRecognitionProxy>();
        SetField(worker, "_faceRecognition", faceRecognition);
        SetField(worker, "_requirePhoto", false);

        // A single change for P0001. With RequirePhoto off, the proxy must still have been handed
        // a non-null photo.
        await Call(worker, "ProcessChanges", new List<ChangeInfo> { new() { personId = "P0001", LastChanged = DateTime.Now } }, true);
        await worker.StopAsync(CancellationToken.None);

        Assert.NotNull(Assert.Single(((FaceRecognitionProxy)faceRecognition).Photos));
    }

    [Fact]
    public async Task ChangedPersonIsUpdatedInPlaceAndMovesTheCheckpoint()
    {
        var (worker, faceRecognition) = await StartWorker();
        // Card 1 stands in for an old card number, and the update must replace it with the
        // provider's 16146547.
        var faceId = await Replicated(faceRecognition, "P0001", "1");
        // A fixed time lets the checkpoint be compared exactly after processing.
        var changed = new DateTime(2024, 2, 1, 12, 0, 0);
        // The row is changed in the ACS database and restored in finally, so the seed data stays
        // as the other tests expect it.
        fixture.Acs("UPDATE PERSONS SET LASTNAME = 'Petrova' WHERE PERSID = 'P0001'");
        try
        {
            await Call(worker, "ProcessChanges", new List<ChangeInfo> { new() { personId = "P0001", LastChanged = changed } }, true);
        }
        finally
        {
            fixture.Acs("UPDATE PERSONS SET LASTNAME = 'Petrov' WHERE PERSID = 'P0001'");
            await worker.StopAsync(CancellationToken.None);
        }

        // The face id is the same one, so the person was updated rather than created anew.
        Assert.Equal(faceId, Assert.Single(await faceRecognition.GetAllPersonIds()));
        Assert.Equal("Petrova", (await faceRecognition.GetPerson(faceId)).LastName);
        using var db = new DatabaseService();
        Assert.Equal(faceId, await db.SelectFaceRecognitionIdByDataProviderId("P0001"));
        Assert.Equal("16146547", await db.SelectCard(faceId));
        Assert.Equal(changed, await db.GetLastUpdateTime());
    }

    [Fact]
    public async Task ChangedPersonThatFaceRecognitionLostIsCreatedAgainUnderItsRelation()
    {
        var (worker, faceRecognition) = await StartWorker();
        using (var db = new DatabaseService())
        {
            // A relation pointing at a face id the emulator never issued.
            await db.UpdateRelations([new PersonRelation { DataProviderId = "P0001", FaceRecognitionId = "lost", CardNum = "1" }]);
        }

        await Call(worker, "ProcessChanges", new List<ChangeInfo> { new() { personId = "P0001", LastChanged = DateTime.Now } }, true);
        await worker.StopAsync(CancellationToken.None);

        // A new face person is created, and the relation for P0001 now points to it, with the card
        // re-read.
        var faceId = Assert.Single(await faceRecognition.GetAllPersonIds());
        using var check = new DatabaseService();
        Assert.Equal(faceId, await check.SelectFaceRecognitionIdByDataProviderId("P0001"));
        Assert.Equal("16146547", await check.SelectCard(faceId));
    }

    [Fact]
    public async Task RemovedPersonIsDeletedWithItsRelation()
    {
        var (worker, faceRecognition) = await StartWorker();
        await Replicated(faceRecognition, "P0001", "16146547");
        // An inactive person is filtered out by the provider, as if removed.
        fixture.Acs("UPDATE PERSONS SET STATUS = 0 WHERE PERSID = 'P0001'");
        try
        {
            await Call(worker, "ProcessChanges", new List<ChangeInfo> { new() { personId = "P0001", LastChanged = DateTime.Now } }, true);
        }
        finally
        {
            fixture.Acs("UPDATE PERSONS SET STATUS = 1 WHERE PERSID = 'P0001'");
            await worker.StopAsync(CancellationToken.None);
        }

        Assert.Empty(await faceRecognition.GetAllPersonIds());
        using var db = new DatabaseService();
        // With the face person gone, the relation is gone too, leaving no records.
        Assert.False(db.HasRecords());
    }

    [Fact]
    public async Task PersonOnGuardNoLongerHasIsDeletedWithItsRelation()
    {
        var (worker, faceRecognition) = await StartWorker();
        // OnGuard answers an empty person (no AcsPersonId) for an employee whose row is gone.
        SetField(worker, "_dataProvider", new OnGuardDataProvider.OnGuardDataProvider());
        // Without RequirePhoto, so the missing photo does not decide it.
        SetField(worker, "_requirePhoto", false);
        // Employee 99 is not in the OnGuard seed data, so the provider answers an empty person for
        // it.
        await Replicated(faceRecognition, "99", "558000");

        await Call(worker, "ProcessChanges", new List<ChangeInfo> { new() { personId = "99", LastChanged = DateTime.Now } }, true);
        await worker.StopAsync(CancellationToken.None);

        Assert.Empty(await faceRecognition.GetAllPersonIds());
        using var db = new DatabaseService();
        // The card lookup finds nothing once the relation is deleted.
        Assert.Null(await db.SelectFaceRecognitionIdByCardNum("558000"));
        Assert.False(db.HasRecords());
    }

    [Fact]
    public async Task IntegrityCheckDeletesRelationsTheDataProviderNoLongerHasWithoutMovingTheCheckpoint()
    {
        var (worker, faceRecognition) = await StartWorker();
        var kept = await Replicated(faceRecognition, "P0001", "16146547");
        // P0099 is not in the BisAce seed data, so the integrity check reports it as deleted.
        await Replicated(faceRecognition, "P0099", "1");
        // A known checkpoint, to show that the integrity check leaves it unchanged.
        var checkpoint = new DateTime(2024, 3, 1);
        using (var db = new DatabaseService())
        {
            await db.SetLastUpdateTime(checkpoint);
        }

        // The call's result is cast to the Task it returns and awaited twice below; awaiting a
        // task a second time just gives its result again.
        var deleted = (Task<List<ChangeInfo>>)Call(worker, "GetChangesForDeletedRecords");
        Assert.Equal("P0099", Assert.Single(await deleted).personId);
        // The false passed here, unlike the true in the change tests, goes with the checkpoint
        // staying where it was set.
        await Call(worker, "ProcessChanges", await deleted, false);
        await worker.StopAsync(CancellationToken.None);

        Assert.Equal(kept, Assert.Single(await faceRecognition.GetAllPersonIds()));
        using var check = new DatabaseService();
        Assert.Equal(new[] { "P0001" }, await check.GetDataProviderIds());
        Assert.Equal(checkpoint, await check.GetLastUpdateTime());
    }

    [Fact]
    public async Task ConnectionCheckReportsTheRefusedLicenceToTheMonitoringServer()
    {
        var (worker, _) = await StartWorker();
        using var cts = new CancellationTokenSource();
        // CheckConnection runs as a loop until it is cancelled, reporting to the monitoring
        // component read from the Worker below.
        var check = Call(worker, "CheckConnection", cts.Token);
        var root = (IMonitoringComponent)Field(worker, "_monitoringComponent")!;
        try
        {
            // The check reads the licence itself each round, so it turns the flag set above back off.
            Assert.True(WaitFor(() => root.MonitoringProps.GetValueOrDefault("License") == "Fail"));
            Assert.True(WaitFor(fixture.MonitoringLines, "License verification error! Module: HtBioMainFeature"));
            Assert.True(WaitFor(fixture.MonitoringLines, "License=Fail"));
        }
        finally
        {
            cts.Cancel();
            await worker.StopAsync(CancellationToken.None);
        }

        // The flag that StartWorker set to true has been turned off by the check.
        Assert.False((bool)Field(worker, "_isLicenseOk")!);
        // The persons count is read only with a valid licence.
        Assert.False(root.MonitoringProps.ContainsKey("Persons"));
    }
}
