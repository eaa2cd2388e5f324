using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Correspond à ReplayService de Lycans_Mods : expose un marqueur de
    /// replay vers le mod d'enregistrement, sans imposer de dépendance dure.
    /// </summary>
    public static class Replay
    {
        private const string RecordKey = "lycans.mods.replay.record";

        public static void PublishImplementation(Action<string, Dictionary<string, object>> record)
        {
            AppDomain.CurrentDomain.SetData(RecordKey, record);
        }

        /// <summary>No-op silencieux si Replay Recorder n'est pas chargé.</summary>
        public static void Record(string action, Dictionary<string, object> payload = null)
        {
            // payload may be null; the recorder receives it as given.
            if (AppDomain.CurrentDomain.GetData(RecordKey) is Action<string, Dictionary<string, object>> record)
            {
                record(action, payload);
            }
        }
    }
}
