using System;
using System.Collections.Generic;
using System.IO;
using Wrench_Shared;

namespace Wrench_FileManager
{
    public class CFileManager
    {
        private CBaton moBaton;

        public CFileManager(ref CBaton roBaton)
        {
            moBaton = roBaton;
        }

        /// <summary>The temp vault folder, created when missing, ending in a separator.</summary>
        public string GetTempFilePath()
        {
            string sPath = moBaton.ConfigManager.TempVaultPath;
            if (string.IsNullOrEmpty(sPath))
                sPath = Path.Combine(Path.GetTempPath(), "WrenchTempVault");
            Directory.CreateDirectory(sPath);
            return Path.TrimEndingDirectorySeparator(Path.GetFullPath(sPath)) + Path.DirectorySeparatorChar;
        }

        /// <summary>Copies a file, overwriting the target; 1 on success, else 0 with the reason in lstMessages.</summary>
        public int CopyFile(string sFrom, string sTo, ref List<string> lstMessages)
        {
            try
            {
                File.Copy(sFrom, sTo, true);
                return 1;
            }
            catch (Exception ex)
            {
                lstMessages = lstMessages ?? new List<string>();
                lstMessages.Add(ex.Message);
                return 0;
            }
        }
    }
}
