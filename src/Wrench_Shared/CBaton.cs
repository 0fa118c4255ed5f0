using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Wrench_Shared
{
    /// <summary>
    /// What a caller hands to every component: the user, the client's time zone, the settings and
    /// the messages that the call leaves behind.
    /// </summary>
    public class CBaton
    {
        public int iUserId;
        /// <summary>A time zone id; dates written in SET statements are converted from it to the server's.</summary>
        public string clientTimeZone;
        public CConfigManager ConfigManager = new CConfigManager();
        public CMessages Messages = new CMessages();
    }

    public class CConfigManager
    {
        public int DefaultLanguageID = 1;
        public string ConnectionString;
        /// <summary>The provider CDBManager opens its connections with.</summary>
        public DbProviderFactory DbProviderFactory = SqlClientFactory.Instance;
        /// <summary>The temp vault folder; the system temp folder's WrenchTempVault when empty.</summary>
        public string TempVaultPath;
    }

    /// <summary>The messages of one call, with the call's overall status.</summary>
    public class CMessages : List<CMessage>
    {
        public int ProcessStatus;

        public void Add(CMessage oMessage, string sField, int iRow = -1, int iColumn = -1, string sControl = "", int iSource = 0,
            object oTag = null, CEnumerator.MessageType eType = CEnumerator.MessageType.Error, object oData = null)
        {
            Add(oMessage.CopyMessageInformation(sField, iRow, iColumn, sControl, iSource, oTag, eType, oData, oMessage.ReturnCode, oMessage.Details));
        }

        public void AddRange(List<string> lstTexts)
        {
            foreach (string sText in lstTexts ?? new List<string>())
                Add(new CMessage { Text = sText });
        }
    }

    public class CMessage
    {
        public CEnumerator.Modules Module;
        public int Number;
        public string Text;
        public string Field, Control;
        public int Row = -1, Column = -1, Source;
        public object Tag, Data, Details;
        public CEnumerator.MessageType Type = CEnumerator.MessageType.Error;
        public CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.GenericError;

        public CMessage CopyMessageInformation(string sField, int iRow, int iColumn, string sControl, int iSource, object oTag,
            CEnumerator.MessageType eType, object oData, CEnumerator.ReturnCode eReturnCode, object oDetails)
        {
            Field = sField; Row = iRow; Column = iColumn; Control = sControl; Source = iSource;
            Tag = oTag; Type = eType; Data = oData; ReturnCode = eReturnCode; Details = oDetails;
            return this;
        }

        public override string ToString() => Module + " " + Number + ": " + Text;
    }

    public class NucleusException : Exception
    {
        public NucleusException(CMessage oMessage) : base(oMessage.Text) { }
    }
}
