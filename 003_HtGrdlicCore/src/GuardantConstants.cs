/*
 * Holds numeric identifiers grouped by name prefix: two fields named as limits, then feature
 * fields. The fields are public static but neither const nor readonly, so any code can reassign
 * them at runtime. Among the feature fields, each value from 1 to 31 and from 34 to 54 appears
 * exactly once. A new feature therefore needs a number that is not already listed here.
 */
namespace HtGrdlicCore
{
    public static class GuardantConstants
    {
        /// <summary>
        /// These two values equal the numbers of HtBioLunaFeature and HtBioFindFaceFeature. A limit
        /// number and a feature number cannot be told apart by value alone.
        /// </summary>
        public static uint HtTrafficAccessPointsLimit = 2;
        public static uint HtPassMonitorWorkstationLimit = 3;

        //Features
        public static uint HtBioMainFeature = 1;
        public static uint HtBioLunaFeature = 2;
        public static uint HtBioFindFaceFeature = 3;
        public static uint HtBioNeoFaceFeature = 4;
        public static uint HtBioBisFeature = 5;
        public static uint HtBioOnGuardFeature = 6;
        public static uint HtBioParsecFeature = 7;
        public static uint HtBioProWatchFeature = 8;
        public static uint HtBioSigurFeature = 9;
        public static uint HtBioBastionFeature = 10;
        public static uint HtBioItriumFeature = 11;
        /// <summary>
        /// Visir and Lyrix sit in the Bio group, but their numbers, 46 and 50, lie outside the
        /// group's run of 1 to 11.
        /// </summary>
        public static uint HtBioVisirFeature = 46;
        public static uint HtBioLyrixFeature = 50;

        public static uint HtOgWebplatformFeature = 12;

        public static uint HtVideoAlarmMainFeature = 13;
        public static uint HtVideoAlarmBisFeature = 14;
        public static uint HtVideoAlarmOnGuardFeature = 15;
        public static uint HtVideoAlarmRadioBarrierFeature = 16;
        public static uint HtVideoAlarmBvmsFeature = 17;
        /// <summary>
        /// The VideoAlarm group likewise continues at 37, 41 and 42, after its run of 13 to 17.
        /// </summary>
        public static uint HtVideoAlarmWolfFeature = 37;
        public static uint HtVideoAlarmLyrixFeature = 41;
        public static uint HtVideoAlarmVoVmsFeature = 42;
        

        public static uint HtWorkTimeMainFeature = 18;
        public static uint HtWorkTimeBisFeature = 19;
        public static uint HtWorkTimeOnGuardFeature = 20;
        public static uint HtWorkTimeWorkStatioinFeature = 21;

        public static uint HtOnGuard2NFeature = 22;

        public static uint HtBisTraka = 23;
        public static uint HtBisMapAutostaging = 24;

        public static uint HtMonitoringMainFeature = 25;
        public static uint HtMonitoringZabbixFeature = 26;
        public static uint HtMonitoringBisFeature = 27;
        public static uint HtMonitoringBvmsFeature = 40;

        public static uint HtOpcMainFeature = 28;
        public static uint HtOpcSnmp = 29;
        public static uint HtOpcWolf = 30;
        public static uint HtOpcIntegrationMonitor = 31;

        public static uint HtMercuryMainFeature = 38;
        public static uint HtMercuryAamSystemsFeature = 39;

        public static uint HtBisIssReportsFeature = 44;

        public static uint HtAuditTrailFeature = 49;
         
        public static uint HtMapServerMainFeature = 47;

        public static uint HtPassMonitorMainFeature = 45;

        public static uint HtPassMontorBisFeature = 51;

        /// <summary>
        /// The Traffic group is not listed in numeric order: 43 is placed between 48 and 52.
        /// </summary>
        public static uint HtTrafficMainFeature = 34;
        public static uint HtTrafficLunaCarsFeature = 35;
        public static uint HtTrafficOnGuardFeature = 36;
        public static uint HtTrafficVoVmsFeature = 48;
        public static uint HtTrafficSberAnprFeature = 43;
        public static uint HtTrafficLyrixFeature = 52;

        public static uint HtVkvConfig = 53;
        public static uint HtVoVmsProxy = 54;
    }
}
