/*
 * Keeps the message texts in a static table keyed by module and number and turns a key into a new
 * CMessage. Lookups never fail on a missing key: an unknown pair yields a generated text instead.
 * Placeholders such as {0} are filled with string.Format from the caller's arguments, or with an
 * empty string when none are given. The language id is accepted, but no text depends on it.
 */
using System.Collections.Generic;
using Wrench_Shared;

namespace Wrench_MessageBank
{
    /// <summary>The message bank: numbered texts per module, in English (language 1).</summary>
    public class CMsgManager
    {
        /// <summary>
        /// Each value is a Radar message number in the table below: 1 the unexpected error with a
        /// {0} slot, 11 the Azure restriction, 16 the missing privilege, 30 the failed download.
        /// </summary>
        public enum Messages_Radar { Error = 1, ActivityNotSupported = 11, RadarUnAuthorized = 16, ErrorDownloadingFile = 30 }

        /// <summary>
        /// Numbers are unique only within a module: 26 is the missing index text under Radar and
        /// the id reservation text under Diagnostics.
        /// </summary>
        private static readonly Dictionary<(CEnumerator.Modules, int), string> moTexts = new Dictionary<(CEnumerator.Modules, int), string>
        {
            { (CEnumerator.Modules.Radar, 1), "An unexpected error occurred: {0}" },
            { (CEnumerator.Modules.Radar, 3), "The activity's last processed time could not be updated." },
            { (CEnumerator.Modules.Radar, 5), "The activity process could not be saved." },
            { (CEnumerator.Modules.Radar, 6), "The activity process could not be updated." },
            { (CEnumerator.Modules.Radar, 7), "The request is empty or incomplete." },
            { (CEnumerator.Modules.Radar, 8), "The server information could not be read." },
            { (CEnumerator.Modules.Radar, 9), "The Wrench database details could not be read." },
            { (CEnumerator.Modules.Radar, 10), "The SQL Server Agent jobs could not be read." },
            { (CEnumerator.Modules.Radar, 11), "This activity is not supported on Azure SQL Database." },
            { (CEnumerator.Modules.Radar, 12), "The diagnosis summary could not be read." },
            { (CEnumerator.Modules.Radar, 13), "An activity due in RADAR_ACTIVITIES is not known." },
            { (CEnumerator.Modules.Radar, 14), "The deadlock monitor session could not be started." },
            { (CEnumerator.Modules.Radar, 15), "The deadlock monitor session could not be stopped." },
            { (CEnumerator.Modules.Radar, 16), "You do not have the privilege to run this activity." },
            { (CEnumerator.Modules.Radar, 17), "The activity does not exist." },
            { (CEnumerator.Modules.Radar, 18), "The diagnosis details could not be read." },
            { (CEnumerator.Modules.Radar, 19), "The activity settings could not be updated." },
            { (CEnumerator.Modules.Radar, 20), "The deadlock details could not be read." },
            { (CEnumerator.Modules.Radar, 21), "The running database maintenance could not be cancelled." },
            { (CEnumerator.Modules.Radar, 22), "An index is being rebuilt on this database; try again later." },
            { (CEnumerator.Modules.Radar, 23), "Reindexing failed for {0}" },
            { (CEnumerator.Modules.Radar, 24), "A diagnosis query failed." },
            { (CEnumerator.Modules.Radar, 25), "The deadlock monitor configuration could not be read." },
            { (CEnumerator.Modules.Radar, 26), "The missing index data could not be read." },
            { (CEnumerator.Modules.Radar, 27), "The temporary or backup tables could not be read." },
            { (CEnumerator.Modules.Radar, 28), "The error logs could not be read." },
            { (CEnumerator.Modules.Radar, 29), "No activity to process." },
            { (CEnumerator.Modules.Radar, 30), "The file could not be downloaded." },
            { (CEnumerator.Modules.Diagnostics, 26), "The next id could not be reserved." },
            { (CEnumerator.Modules.Diagnostics, 32), "The id counter returned no value." },
            { (CEnumerator.Modules.Diagnostics, 41), "NATIVE_SERVER_ID is not set in SYS_CONFIG." },
            { (CEnumerator.Modules.Diagnostics, 200), "The next id is out of range." },
        };

        /// <summary>
        /// Passes no arguments, so a text's {0} comes out empty; Radar 1 gives "An unexpected error
        /// occurred: ".
        /// </summary>
        public static CMessage GetMessage(CEnumerator.Modules eModule, int iNumber, int iLanguageId)
        {
            return GetMessage(eModule, iNumber, null, iLanguageId);
        }

        /// <summary>Only English texts are held, so every language id gets them.</summary>
        public static CMessage GetMessage(CEnumerator.Modules eModule, int iNumber, List<string> lstArgs = null, int iLanguageId = 1)
        {
            string sText;
            // An unknown key such as Radar 99 gives the text "Message 99 of " followed by the
            // module's enum name, rather than an error.
            if (!moTexts.TryGetValue((eModule, iNumber), out sText))
                sText = "Message " + iNumber + " of " + eModule;
            // Texts without placeholders pass through unchanged; a list with fewer items than the
            // highest placeholder makes string.Format throw a FormatException, and an empty list
            // does so for any text with {0}.
            sText = string.Format(sText, lstArgs == null ? new object[] { "" } : lstArgs.ToArray());
            // A new CMessage is built on each call, so CopyMessageInformation, which writes into
            // the message it is called on, does not change later lookups; Type and ReturnCode keep
            // their defaults, Error and GenericError.
            return new CMessage { Module = eModule, Number = iNumber, Text = sText };
        }
    }
}
