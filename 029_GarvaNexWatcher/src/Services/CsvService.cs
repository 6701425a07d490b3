/*
 * Reads and writes the access point configuration CSV with CsvHelper, using a semicolon delimiter,
 * UTF-8 and invariant culture in both directions. The class map registered before each call
 * chooses the column layout: APConfigMap for the current file and OldAPConfigMap for the archive.
 * Saving always uses the current layout.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;
using GarvaNex.Watcher.Models;

namespace GarvaNex.Watcher.Services;

/// <summary>
/// Класс предоставляет методы для работы с конфигурационными CSV-данными
/// </summary>
public class CsvService
{
    private readonly Logger _logger;

    public CsvService(Logger logger)
    {
        _logger = logger;
    }
    
    /// <summary>
    /// Получить reader
    /// </summary>
    private CsvReader GetReader(string filePath)
    {
        // ReSharper disable once RedundantDelegateCreation
        var reader = new StreamReader(new FileStream(filePath, FileMode.OpenOrCreate), System.Text.Encoding.UTF8);

        // The OpenOrCreate mode above creates a missing file instead of throwing. Malformed fields
        // go to the BadDataFound handler, which logs the raw record rather than raising an
        // exception.
        CsvConfiguration config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = ";",
            Encoding = System.Text.Encoding.UTF8,
            BadDataFound = c => _logger.Write(LogType.Error, "Bad data found: " + c.RawRecord)
        };

        // Passing false for leaveOpen means disposing the CsvReader also disposes the StreamReader
        // and the file stream.
        return new CsvReader(reader, config, false);
    }
    
    /// <summary>
    /// Получить writer
    /// </summary>
    private CsvWriter GetWriter(string filePath)
    {
        // FileMode.Create truncates an existing file, so a save replaces the whole configuration.
        StreamWriter writer = new StreamWriter(new FileStream(filePath, FileMode.Create), System.Text.Encoding.UTF8);

        CsvConfiguration config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = ";",
            Encoding = System.Text.Encoding.UTF8,
            MissingFieldFound = null,
            BadDataFound = c => _logger.Write(LogType.Error, "Bad data found: " + c.RawRecord)
        };

        return new CsvWriter(writer, config, false);
    }

    /// <summary>
    /// Загрузить конфигурацию из файла (AccessPointConfig.csv)
    /// </summary>
    public List<APConfig> LoadNewConfig(string filePath)
    {
        using CsvReader csv = GetReader(filePath);
        csv.Context.RegisterClassMap<APConfigMap>();
        // ToList runs the lazy GetRecords enumeration before the using statement disposes the
        // reader. Returning the enumerable itself would read from a closed stream.
        return csv.GetRecords<APConfig>().ToList();
    }

    /// <summary>
    /// Загрузить конфигурацию из файла (AccessPointConfigArchive.csv)
    /// </summary>
    public List<APConfig> LoadOldConfig(string filePath)
    {
        using CsvReader csv = GetReader(filePath);
        csv.Context.RegisterClassMap<OldAPConfigMap>();
        return csv.GetRecords<APConfig>().ToList();
    }

    /// <summary>
    /// Сохранить конфигурацию в файл (AccessPointConfig.csv)
    /// </summary>
    public void SaveNewConfig(string filePath, List<APConfig> records)
    {
        using CsvWriter csv = GetWriter(filePath);
        csv.Context.RegisterClassMap<APConfigMap>();
        csv.WriteRecords(records);
    }
}
