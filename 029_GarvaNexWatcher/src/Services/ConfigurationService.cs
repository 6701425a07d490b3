/*
 * Turns rows read from the access point CSV into AccessPoint objects and supplies helpers used
 * during an access attempt. GetDefault fills each record's NetWiegandIP and NetWiegandChannel from
 * the Wiegand out or in columns. ValidateAccessPoint checks a record against the points already
 * accepted. CreateAccessPoint then builds the AccessPoint, pointing every device address at one
 * net Wiegand address and loading recognition settings for the record's group. During a session,
 * GrantingAccessPreSet stamps the session start and GetLastPersonId resolves the person identifier
 * from the face result or a card lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using GarvaNex.Watcher.Models;

namespace GarvaNex.Watcher.Services;

/// <summary>
/// Класс для работы с конфигурацией (файл AccessPointConfig.csv)
/// </summary>
public static class ConfigurationService
{
    /// <summary>
    /// Установка значений по умолчанию и проверка минимального набора параметров
    /// </summary>
    /// <param name="records">Конфигурация из файла (AccessPointConfig.csv)</param>
    /// <returns>Исправленная конфигурация</returns>
    public static List<APConfig> GetDefault(List<APConfig> records)
    {
        
        // Разбор параметров конфигурации
        foreach (var config in records)
        {
            // Out columns take priority over in columns, so with WiegandOutIP set, WiegandInIP is
            // ignored even if it differs. The record is changed in place and the same list is
            // returned.
            if (!string.IsNullOrEmpty(config.WiegandOutIP))
            {
                config.NetWiegandIP = config.WiegandOutIP;
            }
            else
            {
                if (!string.IsNullOrEmpty(config.WiegandInIP))
                {
                    config.NetWiegandIP = config.WiegandInIP;
                }
            }

            // The channel follows the same out-before-in rule independently of the IP. An IP from
            // the out column can therefore pair with a channel from the in column when only
            // WiegandOutNumber is empty.
            if (!string.IsNullOrEmpty(config.WiegandOutNumber))
            {
                config.NetWiegandChannel = config.WiegandOutNumber;
            }
            else
            {
                if (!string.IsNullOrEmpty(config.WiegandInNumber))
                {
                    config.NetWiegandChannel = config.WiegandInNumber;
                }
            }

            // When the terminal itself is the Wiegand out device, both derived fields are emptied.
            // CreateAccessPoint then treats the record as having no separate net Wiegand device
            // and substitutes the terminal IP.
            if (config.TerminalIP == config.WiegandOutIP)
            {
                config.NetWiegandIP = "";
                config.NetWiegandChannel = "";
            }
        }

        return records;
    }

    /// <summary>
    /// Формирование структуры данных AccessPoint на основе конфигурации
    /// </summary>
    public static AccessPoint CreateAccessPoint(APConfig record)
    {
        var result = new AccessPoint();

        // Without a separate net Wiegand device, the terminal address stands in for both the
        // Wiegand and relay addresses, and IsSurrogateNwIp marks that substitution.
        if (string.IsNullOrEmpty(record.NetWiegandIP))
        {
            result.IsSurrogateNwIp = true;
            result.NetWiegandIP = record.TerminalIP;
            result.RelayIP = record.TerminalIP;
        }
        else
        {
            result.NetWiegandIP = record.NetWiegandIP;
            result.RelayIP = record.NetWiegandIP;
        }

        // A channel above 1 also sets IsSurrogateNwIp, even when a real device IP exists, and
        // int.Parse throws FormatException for a non-numeric channel. Example: channel "2" gives
        // true, while "1" or "0" leaves the flag as set above.
        if (!string.IsNullOrEmpty(record.NetWiegandChannel) && int.Parse(record.NetWiegandChannel) > 1)
        {
            result.IsSurrogateNwIp = true;
        }

        result.TerminalIP = record.TerminalIP;
        result.NetWiegandChannel = record.NetWiegandChannel;

        // An empty channel becomes "0" in both the result and the source record. Later code
        // reading either object sees the same value, and the int.Parse below never gets an empty
        // string.
        if (string.IsNullOrEmpty(result.NetWiegandChannel))
        {
            result.NetWiegandChannel = "0";
            record.NetWiegandChannel = "0";
        }

        // PortsEnable follows the record's own NetWiegandIP, not the substituted one, so a point
        // running on its terminal address keeps it false. GrantingAccessPreSet reads this flag.
        if (!string.IsNullOrEmpty(record.NetWiegandIP)) // Не копировать в processed
        {
            result.PortsEnable = true;
        }

        // Every Wiegand, relay, door sensor and LED setting shares the one net Wiegand address and
        // channel; only the port letters differ. Example: a record with no net Wiegand IP and no
        // channel gets all addresses equal to TerminalIP, all numbers 0 and PortsEnable false.
        var nwChannel = int.Parse(result.NetWiegandChannel);

        result.WiegandOutIP = result.NetWiegandIP;
        result.WiegandOutNum = nwChannel;

        result.WiegandInIP = result.NetWiegandIP;
        result.WiegandInNum = nwChannel;

        result.RelayNum = nwChannel;
        result.DoorSensorIP = result.NetWiegandIP;
        result.DoorSensorChannel = result.NetWiegandChannel;
        result.DoorSensorPort = "B";
        result.LedAccessIP = result.NetWiegandIP;
        result.LedAccessChannel = result.NetWiegandChannel;
        result.LedAccessPort = "A";
        result.LedDenyIP = result.NetWiegandIP;
        result.LedDenyChannel = result.NetWiegandChannel;
        result.LedDenyPort = "C";

        // StrRecognitionMode is used as the name of the settings group to read.
        result.RecognitionSettings = LoadRecognitionSettings(record.StrRecognitionMode) ?? new RecognitionSettings();
        
        return result;
    }

    /// <summary>
    /// Загрузка параметров распознавания для точки доступа с заданным именем из конфигурационного файла  [RecognitionSettings2.csv]
    /// </summary>
    public static GarvaNex.Common.Models.RecognitionSettings LoadRecognitionSettings(string settingsGroupName)
    {
        // Each setting is read by its own key from the named group through Configuration. How a
        // missing key becomes a value is up to the GetValue, GetIntValue and GetBoolValue helpers.
        GarvaNex.Common.Models.RecognitionSettings settings = new()
        {
            AccessGrantedTimeoutMs = Configuration.GetIntValue("AccessGrantedTimeoutMs", settingsGroupName),
            CardCodeMask = Configuration.GetValue("CardCodeMask", settingsGroupName),
            DisplayAccessByCard = Configuration.GetBoolValue("DisplayAccessByCard", settingsGroupName),
            DisplayAccessByFace = Configuration.GetBoolValue("DisplayAccessByFace", settingsGroupName),
            DisplayAcsAccessResult = Configuration.GetBoolValue("DisplayAcsAccessResult", settingsGroupName),
            DisplayCardNotFound = Configuration.GetBoolValue("DisplayCardNotFound", settingsGroupName),
            DisplayFaceNotRecognized = Configuration.GetBoolValue("DisplayFaceNotRecognized", settingsGroupName),
            DisplayIntervalMs = Configuration.GetIntValue("DisplayIntervalMs", settingsGroupName),
            Facility = Configuration.GetIntValue("Facility", settingsGroupName),
            FailedRecognitionCardNumber = Configuration.GetValue("FailedRecognitionCardNumber", settingsGroupName),
            FinishSessionByDoorContact = Configuration.GetBoolValue("FinishSessionByDoorContact", settingsGroupName),
            ForwardReceivedCode = Configuration.GetBoolValue("ForwardReceivedCode", settingsGroupName),
            GatewayVerificationTimeoutMs = Configuration.GetIntValue("GatewayVerificationTimeoutMs", settingsGroupName),
            HoldByDoorContact = Configuration.GetBoolValue("HoldByDoorContact", settingsGroupName),
            InputCardFormats = Configuration.GetValue("InputCardFormats", settingsGroupName),
            InputCardTargetFormat = Configuration.GetValue("InputCardTargetFormat", settingsGroupName),
            IntegrationByCardNumber = Configuration.GetBoolValue("IntegrationByCardNumber", settingsGroupName),
            KeyboardCodeLength = Configuration.GetIntValue("KeyboardCodeLength", settingsGroupName),
            KeyboardTimeoutMs = Configuration.GetIntValue("KeyboardTimeoutMs", settingsGroupName),
            LowSimilarity = Configuration.GetIntValue("LowSimilarity", settingsGroupName),
            ManualBypass = Configuration.GetBoolValue("ManualBypass", settingsGroupName),
            Parity = Configuration.GetBoolValue("Parity", settingsGroupName),
            PauseAfterRecognitionMs = Configuration.GetIntValue("PauseAfterRecognitionMs", settingsGroupName),
            PreVerificationTimeoutMs = Configuration.GetIntValue("PreVerificationTimeoutMs", settingsGroupName),
            RecognitionMode = Configuration.GetValue("RecognitionMode", settingsGroupName),
            RelayDelayMs = Configuration.GetIntValue("RelayDelayMs", settingsGroupName),
            RequestPhotoWhenCardPresented = Configuration.GetBoolValue("RequestPhotoWhenCardPresented", settingsGroupName),
            RequestTimeoutMs = Configuration.GetIntValue("RequestTimeoutMs", settingsGroupName),
            ReverseCardCodeBytes = Configuration.GetBoolValue("ReverseCardCodeBytes", settingsGroupName),
            Similarity = Configuration.GetIntValue("Similarity", settingsGroupName),
            TerminalDll = Configuration.GetValue("TerminalDll", settingsGroupName),
            UseRelay = Configuration.GetBoolValue("UseRelay", settingsGroupName),
            UseWiegand = Configuration.GetBoolValue("UseWiegand", settingsGroupName),
            VariableLengthCardCode = Configuration.GetBoolValue("VariableLengthCardCode", settingsGroupName),
            VerificationTimeoutMs = Configuration.GetIntValue("VerificationTimeoutMs", settingsGroupName),
            VkvGreetingTemplateDataFileName = Configuration.GetValue("VkvGreetingTemplateDataFileName", settingsGroupName)
        };

        // AcsDeviceDll is overwritten only by a non-empty configured value; otherwise the value
        // RecognitionSettings starts with is kept.
        var configAcsDeviceDll = Configuration.GetValue("AcsDeviceDll", settingsGroupName);

        settings.AcsDeviceDll = !string.IsNullOrEmpty(configAcsDeviceDll) ? configAcsDeviceDll : settings.AcsDeviceDll;
        
        return settings;
    }

    /// <summary>
    /// Подготовка структуры AccessPoint к разрешению прохода
    /// </summary>
    public static void GrantingAccessPreSet(AccessPoint accessPoint)
    {
        // The session start is stamped only for points with their own net Wiegand device and a
        // recognition mode other than VideoIn; otherwise SessionStartTime is left unchanged.
        if (accessPoint.PortsEnable && accessPoint.RecognitionMode != RecognitionMode.VideoIn)
        {
            accessPoint.SessionStartTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Возвращает идентификатор (ник?) человека из персональных данных.
    /// </summary>
    public static async Task<string> GetLastPersonId(AccessPoint accessPoint)
    {
        // Идентификатор может быть указан в группе, полученной с распознавания лица
        string result = null;

        // Если идентификация по лицу, то идентификатор может быть уже определен
        if (accessPoint.AccessGrantedType == AccessGrantedType.Face)
        {
            // For face access, the identifier already held in LastFRid is used without a database
            // query.
            result = accessPoint.LastFRid;
        }

        // Если идентификация по карте, получаем идентификатор из базы
        if (accessPoint.AccessGrantedType == AccessGrantedType.Card)
        {
            using DatabaseService db = new();
            // For card access, the identifier is looked up by the last event's card number. The
            // DatabaseService is disposed when this block ends, after the await completes.
            result = await db.SelectFaceRecognitionIdByCardNum(accessPoint.LastIdentificatorEvent.CardNumber);
        }

        // Any other access type, or a null from either source, yields an empty string, so callers
        // never receive null.
        return result ?? string.Empty;
    }

    /// <summary>
    /// Проверка конфигурации на соответствие условиям
    /// </summary>
    public static void ValidateAccessPoint(APConfig record, Dictionary<string, AccessPoint> result)
    {
        // Нет повторяющихся имен точек доступа
        if (result.ContainsKey(record.AccessPointName))
        {
            // Each check compares the record against points already in the dictionary and throws
            // on the first conflict, so each point must be added after it passes. A null
            // AccessPointName makes ContainsKey throw ArgumentNullException.
            throw new Exception($"Duplicate access point name in configuration: {record.AccessPointName}");
        }

        // Нет повторяющихся IP-адресов соединений для разных точек доступа
        if (!string.IsNullOrEmpty(record.TerminalIP) && result.Any(i => i.Value.TerminalIP == record.TerminalIP))
        {
            // Empty terminal IPs are skipped, so several records without a terminal are allowed.
            throw new Exception($"Duplicate Terminal IP in configuration: {record.TerminalIP}");
        }

        // Нет повторяющихся IP-адресов соединений для разных точек доступа
        if (!string.IsNullOrEmpty(record.NetWiegandIP) && result.Any(i => i.Value.NetWiegandIP == record.NetWiegandIP && i.Value.NetWiegandChannel == record.NetWiegandChannel))
        {
            // Only the address and channel pair must be unique. The same net Wiegand IP with
            // channels "1" and "2" passes, while a repeated channel on that IP throws.
            throw new Exception($"Duplicate Net Wiegand IP or Net Wiegand Channel in configuration: {record.NetWiegandIP}:{record.NetWiegandChannel}");
        }

        // NetWiegandIP (если есть) не должен совпадать с terminalIP в других настройках
        if (!string.IsNullOrEmpty(record.NetWiegandIP) && result.Any(i => i.Value.TerminalIP == record.NetWiegandIP))
        {
            // This record's net Wiegand address must not be another point's terminal address.
            throw new Exception($"Duplicate IP addresses in configuration: {record.NetWiegandIP}");
        }

        // terminalIP (если есть) не должен совпадать с NetWiegandIP в других настройках
        if (!string.IsNullOrEmpty(record.TerminalIP) && result.Any(i => i.Value.NetWiegandIP == record.TerminalIP))
        {
            // The reverse cross-check: this terminal address must not be another point's net
            // Wiegand address.
            throw new Exception($"Duplicate IP addresses in configuration: {record.TerminalIP}");
        }

        // Нет повторяющихся Token контроллеров
        if (!string.IsNullOrEmpty(record.TerminalToken) && result.Any(i => i.Value.TerminalToken == record.TerminalToken))
        {
            throw new Exception($"Duplicate Terminal Token in configuration: {record.TerminalToken}");
        }
    }

}
