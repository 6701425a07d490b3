/*
 * Checks a named license feature and reports the result as a LicenseInfo object instead of
 * throwing. The name is resolved to a numeric feature code via reflection, the expiry date is read
 * from the Guardant check, and the date is turned into a status and a display string.
 */
using HtGrdlicCore;
using System.Reflection;

namespace GarvaNex.Common.Services
{
    public class LicenseInfo
    {
        public bool IsOk { get; set; }
        public DateTime ExpireDateTime { get; set; } = DateTime.MinValue;
        public string ExpireString { get; set; } = string.Empty;
        public uint Limit { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }

    public sealed class LicenseManager
    {
        /// <summary>
        /// The feature string must exactly match the name of a public static field on
        /// GuardantConstants whose value is a uint. An unknown name returns IsOk false with "Not
        /// found".
        /// </summary>
        public static LicenseInfo GetLicenseInfo(string feature)
        {
            var status = new LicenseInfo() { IsOk = false };

            // Получаем значение константы по имени
            FieldInfo field = typeof(GuardantConstants).GetField(feature);
            if (field == null)
            {
                status.ErrorMessage = "License feature '" + feature + "' not found!";
                status.ExpireString = "Not found";
                return status;
            }

            // Проверяем лицензию
            try
            {
                // The static field is read by reflection; the argument passed to GetValue is
                // ignored for static fields.
                var date = Guardant.Check((uint)field.GetValue(0));
                status.ExpireDateTime = date;

                // DateTime.MaxValue is treated as a license with no expiry, and DateTime.MinValue
                // as an unknown state.
                if (date == DateTime.MaxValue)
                {
                    status.ExpireString = "Perpetual";
                    status.IsOk = true;
                }
                else if (date == DateTime.MinValue)
                {
                    status.ExpireString = "Unknown";
                    status.IsOk = false;
                }
                else
                {
                    status.ExpireString = status.ExpireDateTime.ToString("dd.MM.yyyy");
                    // Any other date is valid only while it is still later than the local current
                    // time.
                    status.IsOk = date > DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the check is kept as the error message, and IsOk stays false.
                status.ErrorMessage = ex.Message;
                status.ExpireString = "Unknown";
            }

            return status;
        }
    }
}
