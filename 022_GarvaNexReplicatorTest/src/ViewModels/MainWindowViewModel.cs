/*
 * Keeps person rows in a DynamicData cache keyed by PersonId and exposes them to the view as a
 * read-only collection sorted newest first. AddData loads rows in batches, while AddInfo rebuilds
 * every cached row from a data provider's person record and photo and can drop people without a
 * card number. Both loaders stop quietly on cancellation, and they log any other error and show it
 * in a message box. Rows that leave the cache, whether replaced, removed or cleared, are disposed
 * by the pipeline, which frees their photos.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Logging;
using DynamicData;
using DynamicData.Binding;
using GarvaNex.Common.Interfaces;
using GarvaNex.ReplicatorTest.Models;
using GarvaNex.ReplicatorTest.Services;
using GarvaNex.UtilCommon.Services;

namespace GarvaNex.ReplicatorTest.ViewModels;

public class MainWindowViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    
    /// <summary>
    /// Filled by Bind in the constructor; the view reads it and never writes it.
    /// </summary>
    private readonly ReadOnlyObservableCollection<Data> dataCollection;
    
    /// <summary>
    /// AddOrUpdate with an existing PersonId replaces that row instead of adding a second one.
    /// </summary>
    private readonly SourceCache<Data, string> _dataSource = new (x => x.PersonId);
	
    public ReadOnlyObservableCollection<Data> DataCollection => dataCollection;
    
    private ObservableCollection<string> dllCollection = [];
    
    public MainWindowViewModel()
    {
        // The pipeline only runs once Subscribe is called; DisposeMany disposes each Data the
        // cache drops or replaces.
        _dataSource.Connect()
            .SortBy(d => d.LastChanged, SortDirection.Descending)
            .Bind(out dataCollection)
            .DisposeMany()
            .Subscribe();
    }
    
    public ObservableCollection<string> DllCollection
    {
        get => dllCollection;
        set
        {
            dllCollection = value;
            OnPropertyChanged(nameof(DllCollection));
        }
    }
    public async Task AddData(IEnumerable<Data> items, CancellationToken token)
    {
        try
        {
            // Each chunk is one Edit and one change set, so 2500 items become batches of 1000,
            // 1000 and 500 rather than 2500 separate updates.
            foreach (var chunk in items.Chunk(1000))
            {
                // Cancellation is checked between chunks, so chunks already applied stay in the
                // cache.
                if (token.IsCancellationRequested)
                {
                    break;
                }
                _dataSource.Edit(updater => updater.AddOrUpdate(chunk));
                // The short delay yields between batches, and if the token is cancelled here it
                // throws OperationCanceledException, which the empty catch swallows.
                await Task.Delay(1, token);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "ReplicatorTest", ex, ex.Message);
            await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", exception:ex);
        }
    }
    
    public void ClearData()
    {
        _dataSource.Clear();
    }
    
    /// <summary>
    /// Counts every cached row, since the sort in the pipeline does not filter any out.
    /// </summary>
    public int GetCount()
    {
        return _dataSource.Count;
    }
    
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new(name));
    }

    public async Task AddInfo(IDataProvider dataProviderInstance, bool replicateWithCardsOnly, CancellationToken token)
    {
        try
        {
            foreach (var data in _dataSource.Items)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                // People the provider has no record for are skipped and keep their existing row
                // unchanged.
                var info = dataProviderInstance.GetPersonInfo(data.PersonId);
                if (info == null)
                {
                    continue;
                }
                
                var img = dataProviderInstance.GetPersonPhoto(data.PersonId);
                // A new Data with the same PersonId replaces the old row, and DisposeMany then
                // disposes the old one along with its photo.
                var item = new Data
                {
                    LastChanged = data.LastChanged,
                    PersonId = data.PersonId,
                    AcsPersonId = info.AcsPersonId,
                    AdditionalData = info.AdditionalData,
                    CardFacilityHex = info.CardFacilityHex,
                    CardNumber = info.CardNumber,
                    CardNumberHex = info.CardNumberHex,
                    Department = info.Department,
                    FirstName = info.FirstName,
                    JobTitle = info.JobTitle,
                    LastName = info.LastName,
                    MiddleName = info.MiddleName,
                    SSNO = info.SSNO,
                    Image = ImageService.ConvertImage(img)
                };
                
                // With replicateWithCardsOnly set, a person whose record has a null or empty
                // CardNumber is removed by key; otherwise the rebuilt row is stored.
                _dataSource.Edit(updater =>
                {
                    if (replicateWithCardsOnly)
                    {
                        if (string.IsNullOrEmpty(info.CardNumber))
                        {
                            updater.Remove(item);
                        }
                        else
                        {
                            updater.AddOrUpdate(item);
                        }
                    }
                    else
                    {
                        updater.AddOrUpdate(item);
                    }
                });
                await Task.Delay(1, token);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "ReplicatorTest", ex, ex.Message);
            await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {ex.Message}", exception:ex);
        }
    }
}
