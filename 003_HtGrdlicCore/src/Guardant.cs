/*
 * Wraps the grdlic Feature API to answer licence questions about a feature id. Each public call
 * logs in a new Feature with the vendor codes currently selected, then reads either its remaining
 * time or a four-byte limit value. TestMode chooses which pair of codes later logins use. A non-OK
 * status from login or memory read becomes an Exception.
 */
using System;
using grdlic;
using grdlic.GrdlicApi;

namespace HtGrdlicCore
{
    public static class Guardant
    {
        private static uint publicCode = 0;
        private static uint privateReadCode = 0;

        private static uint testPublicCode = 0;
        private static uint testPrivateReadCode = 0;


        private static bool _testMode;
        /// <summary>
        /// Setting this copies the matching pair of codes into PublicCode and PrivateReadCode, so
        /// it affects only logins made afterwards.
        /// </summary>
        public static bool TestMode
        {
            get => _testMode;
            set
            {
                _testMode = value;

                if (value)
                {
                    PublicCode = testPublicCode;
                    PrivateReadCode = testPrivateReadCode;
                }
                else
                {
                    PublicCode = publicCode;
                    PrivateReadCode = privateReadCode;
                }
            }
        }
        // Private property
        private static uint PublicCode { get; set; } = publicCode;
        /// <summary>
        /// Static initializers run in textual order, so until TestMode is set these hold the
        /// non-test codes.
        /// </summary>
        private static uint PrivateReadCode { get; set; } = privateReadCode;

        public static DateTime Check(uint featureId)
        {
            long timeLimit;
            var feature = GetFeature(featureId);
            feature.GetTimeLimit(out timeLimit);

            return GetExpirationDate(timeLimit);
        }

        public static uint GetLimit(uint featureId, uint limitId)
        {
            var feature = GetFeature(featureId);

            return GetFeatureLimit(feature, limitId);
        }

        private static Feature GetFeature(uint featureId)
        {
            // The doubled braces are format escapes, so the attribute string becomes {
            // "remoteMode": 1 }.
            var attrs = string.Format("{{ \"remoteMode\": {0} }}", 1);
            
            var feature = new Feature(featureId);
            var codes = new VendorCodes(PublicCode, PrivateReadCode, 0);
            var status = feature.Login(codes, attrs);
            
            if (status != Status.GRDLIC_OK)
            {
                throw new Exception(string.Format("Failed to check license: {0}", status));
            }

            return feature;
        }

        private static uint GetFeatureLimit(Feature feature, uint limitId)
        {
            var limitBytes = new byte[4];
            var status = feature.MemoryRead(limitId, 0, 0, limitBytes);

            if (status != Status.GRDLIC_OK)
            {
                throw new Exception(string.Format("Failed to get license limit: {0}", status));
            }

            // BitConverter reads the four bytes in the machine's byte order.
            return BitConverter.ToUInt32(limitBytes, 0);
        }

        private static DateTime GetExpirationDate(long remainingTimeSec)
        {
            // A time limit of zero or less is reported as DateTime.MaxValue. Otherwise 3600
            // seconds gives the local time now plus one hour.
            if (remainingTimeSec <= 0)
                return DateTime.MaxValue;

            return DateTime.Now.AddSeconds(remainingTimeSec);
        }
    }
}
