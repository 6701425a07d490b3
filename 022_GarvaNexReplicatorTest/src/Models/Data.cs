/*
 * Wraps a person record and its change info in a bindable row. Each setter writes through to one
 * of two backing objects and raises PropertyChanged under the public property's name, so a bound
 * view refreshes that column. The photo is the only state held directly in this class, and it is
 * the only thing Dispose releases.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Media.Imaging;
using GarvaNex.Common.Interfaces;

namespace GarvaNex.ReplicatorTest.Models;

public class Data : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Holds the change timestamp and the person id; the main view model's cache keys rows by
    /// PersonId and sorts them by LastChanged.
    /// </summary>
    private readonly ChangeInfo _changeInfo = new ();
    /// <summary>
    /// Holds the person and card fields that the rest of the public properties read and write.
    /// </summary>
    private readonly PersonInfo personInfo = new ();
    /// <summary>
    /// The photo is kept apart from both backing objects because it is a disposable Avalonia
    /// bitmap, not record data.
    /// </summary>
    private Bitmap? _image;
    
    public DateTime LastChanged
    {
        get => _changeInfo.LastChanged;
        set
        {
            _changeInfo.LastChanged = value;
            OnPropertyChanged(nameof(LastChanged));
        }
    }

    /// <summary>
    /// Used as the cache key, so two rows with the same PersonId count as one entry and the later
    /// one replaces the earlier.
    /// </summary>
    public string PersonId
    {
        get => _changeInfo.personId;
        set
        {
            _changeInfo.personId = value;
            OnPropertyChanged(nameof(PersonId));
        }
    }
    
    /// <summary>
    /// AcsPersonID
    /// </summary>
    public string? AcsPersonId
    {
        // Each of these accessors reads and writes personInfo directly, so the value lives only in
        // that object and not in this class.
        get => personInfo.AcsPersonId;
        set
        {
            personInfo.AcsPersonId = value;
            OnPropertyChanged(nameof(AcsPersonId));
        }
    }
    
    /// <summary>
    /// доп. данные
    /// </summary>
    public string? AdditionalData
    {
        get => personInfo.AdditionalData;
        set
        {
            personInfo.AdditionalData = value;
            OnPropertyChanged(nameof(AdditionalData));
        }
    }
    
    /// <summary>
    /// CardFacilityHex
    /// </summary>
    public string? CardFacilityHex
    {
        get => personInfo.CardFacilityHex;
        set
        {
            personInfo.CardFacilityHex = value;
            OnPropertyChanged(nameof(CardFacilityHex));
        }
    }
    
    /// <summary>
    /// CardNumber
    /// </summary>
    public string? CardNumber
    {
        get => personInfo.CardNumber;
        set
        {
            personInfo.CardNumber = value;
            OnPropertyChanged(nameof(CardNumber));
        }
    }
    
    /// <summary>
    /// CardNumberHex
    /// </summary>
    public string? CardNumberHex
    {
        get => personInfo.CardNumberHex;
        set
        {
            personInfo.CardNumberHex = value;
            OnPropertyChanged(nameof(CardNumberHex));
        }
    }
    
    /// <summary>
    /// Отдел / Компания
    /// </summary>
    public string? Department
    {
        get => personInfo.Department;
        set
        {
            personInfo.Department = value;
            OnPropertyChanged(nameof(Department));
        }
    }

    /// <summary>
    /// FirstName
    /// </summary>
    public string? FirstName
    {
        get => personInfo.FirstName;
        set
        {
            personInfo.FirstName = value;
            OnPropertyChanged(nameof(FirstName));
        }
    }
    
    /// <summary>
    /// JobTitle
    /// </summary>
    public string? JobTitle
    {
        get => personInfo.JobTitle;
        set
        {
            personInfo.JobTitle = value;
            OnPropertyChanged(nameof(JobTitle));
        }
    }
    
    /// <summary>
    /// LastName
    /// </summary>
    public string? LastName
    {
        get => personInfo.LastName;
        set
        {
            personInfo.LastName = value;
            OnPropertyChanged(nameof(LastName));
        }
    }
    
    /// <summary>
    /// MiddleName
    /// </summary>
    public string? MiddleName
    {
        get => personInfo.MiddleName;
        set
        {
            personInfo.MiddleName = value;
            OnPropertyChanged(nameof(MiddleName));
        }
    }
    
    /// <summary>
    /// SSNO
    /// </summary>
    public string? SSNO
    {
        get => personInfo.SSNO;
        set
        {
            personInfo.SSNO = value;
            OnPropertyChanged(nameof(SSNO));
        }
    }

    public Bitmap? Image
    {
        get => _image;
        set
        {
            // Any value, including null or the same bitmap, raises the notification, because the
            // setter does not compare with the old value.
            _image = value;
            OnPropertyChanged(nameof(Image));
        }
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Releases the photo; the view model's DisposeMany calls it for a row that is replaced, removed or cleared.
    /// </summary>
    public void Dispose()
    {
        // With no photo set, the null-conditional call does nothing.
        _image?.Dispose();
    }
    
    /// <summary>
    /// Callers pass nameof explicitly, so the CallerMemberName default is used only when a name is
    /// omitted.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        // Builds PropertyChangedEventArgs from the name; with no subscribers the handler is null
        // and nothing is raised.
        PropertyChanged?.Invoke(this, new(name));
    }
}
