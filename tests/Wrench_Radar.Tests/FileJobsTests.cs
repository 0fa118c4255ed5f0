/*
 * Covers the Radar jobs that work on files and drives: counting errors in log files within a date
 * window, measuring a drive, summing old files in the temp vault, and handing out error logs as a
 * copy or a zip. Tests write their own files into the application base folder or the RadarDatabase
 * vault. They set last-write times to place files inside or outside a window, and delete the log
 * files in finally blocks. Failure codes differ from job to job (Fail, GenericError), so each
 * assertion uses the code of its own job.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Xunit;

namespace Wrench_Radar.Tests
{
    /// <summary>The jobs that read files and drives, not the database.</summary>
    public class FileJobsTests
    {
        [Fact]
        public void GetErrorLogDetails_CountsEachLogInRange()
        {
            using RadarDatabase oDb = new RadarDatabase();
            string sFolder = Path.Combine(AppContext.BaseDirectory, "DBTransactionErrorLog");
            Directory.CreateDirectory(sFolder);
            string sRecent = Path.Combine(sFolder, "test-recent.txt"), sOld = Path.Combine(sFolder, "test-old.txt");
            // Of the four lines, two start with "Database operation failed." and one with
            // "GetDataError :"; the expected count of 2 for log type 1 counts only the first form.
            File.WriteAllText(sRecent, "Database operation failed. x\nok\nDatabase operation failed. y\nGetDataError : z\n");
            File.WriteAllText(sOld, "Database operation failed. old\n");
            // Ten days old puts this file outside the one-day window, so it gets no row.
            File.SetLastWriteTime(sOld, DateTime.Now.AddDays(-10));
            try
            {
                DataSet oSet = null;
                // The window runs from a day ago to a minute ahead, which covers the file just
                // written.
                Assert.Equal(CEnumerator.ReturnCode.Success, oDb.Radar.GetErrorLogDetails(ref oSet, 1, DateTime.Now.AddDays(-1), DateTime.Now.AddMinutes(1)));
                DataRow[] oRows = oSet.Tables[0].Select();
                Assert.Equal(2L, oRows.Single(r => (string)r["FILE_FULL_NAME"] == sRecent)["ERROR_COUNT"]);
                Assert.DoesNotContain(oRows, r => (string)r["FILE_FULL_NAME"] == sOld);

                // Called with only a log type, type 3 returns Fail and leaves a single message
                // numbered 1.
                Assert.Equal(CEnumerator.ReturnCode.Fail, oDb.Radar.GetErrorLogDetails(ref oSet, 3));
                Assert.Equal(1, oDb.Baton.Messages.Single().Number);
            }
            finally
            {
                File.Delete(sRecent);
                File.Delete(sOld);
            }
        }

        [Fact]
        public void GetDirectoryDiskStorageInfo_GivesWholeGigabytesOfTheDrive()
        {
            using RadarDatabase oDb = new RadarDatabase();
            decimal dSize = 0, dFree = 0;
            string sPath = Path.GetTempPath();
            // The drive measured is the root of the temp path, so the test compares against that
            // same drive.
            DriveInfo oDrive = new DriveInfo(Path.GetPathRoot(sPath));
            Assert.Equal(CEnumerator.ReturnCode.Success, oDb.Radar.GetDirectoryDiskStorageInfo(sPath, ref dSize, ref dFree));
            // Size is whole gigabytes by integer division, so a drive of 500,107,862,016 bytes
            // gives 465, not 465.76.
            Assert.Equal(oDrive.TotalSize / 1024 / 1024 / 1024, dSize);
            Assert.InRange(dFree, 0, dSize);

            // A relative path has no drive root to measure, so the job returns GenericError and
            // sets the size to -1.
            Assert.Equal(CEnumerator.ReturnCode.GenericError, oDb.Radar.GetDirectoryDiskStorageInfo("relative/folder", ref dSize, ref dFree));
            Assert.Equal(-1, dSize);
        }

        [Fact]
        public void GetVaultUsageDetails_CountsOnlyFilesOlderThanADay()
        {
            using RadarDatabase oDb = new RadarDatabase();
            // The vault folder is the file manager's temp path, which the row's DIRECTORY must
            // equal.
            string sVault = new Wrench_FileManager.CFileManager(ref oDb.Baton).GetTempFilePath();
            // Sparse files: their length counts, though they take no room on the disk.
            foreach ((string sName, long lGigabytes, int iDaysOld) in new[] { ("old.tmp", 3L, 2), ("new.tmp", 2L, 0) })
            {
                // Shifting by 30 multiplies by 2^30, so 3 becomes exactly 3 GiB of file length.
                using (FileStream oStream = File.Create(Path.Combine(sVault, sName)))
                    oStream.SetLength(lGigabytes << 30);
                // old.tmp is dated two days back, while new.tmp keeps a current time.
                File.SetLastWriteTime(Path.Combine(sVault, sName), DateTime.Now.AddDays(-iDaysOld));
            }
            DataSet oSet = null;
            Assert.Equal(CEnumerator.ReturnCode.Success, oDb.Radar.GetVaultUsageDetails(ref oSet, 1));
            DataRow oRow = oSet.Tables[0].Rows[0];
            Assert.Equal(1L, oRow["VAULT_TYPE"]);
            // Only old.tmp's 3 GB is counted; new.tmp's 2 GB is less than a day old.
            Assert.Equal(3m, oRow["VAULT_USGAE_IN_GB"]);
            Assert.Equal(sVault, oRow["DIRECTORY"]);

            // Vault type 2 is refused with GenericError.
            Assert.Equal(CEnumerator.ReturnCode.GenericError, oDb.Radar.GetVaultUsageDetails(ref oSet, 2));
        }

        [Fact]
        public void DownloadErrorlogs_CopiesOneLogAndZipsSeveral()
        {
            using RadarDatabase oDb = new RadarDatabase();
            string sFolder = Path.Combine(AppContext.BaseDirectory, "UnexpectedErrorLog");
            // sOutside sits in the test's temp folder, outside both error-log folders.
            string sFirst = Path.Combine(sFolder, "test-first.txt"), sSecond = Path.Combine(sFolder, "test-second.txt"), sOutside = Path.Combine(oDb.Folder, "outside.txt");
            File.WriteAllText(sFirst, "first log");
            File.WriteAllText(sSecond, "second log");
            File.WriteAllText(sOutside, "not a log");
            try
            {
                DataRequest oRequest = new DataRequest();
                oRequest.objectProperties.Add(new ObjectProperty { PROPERTY = "FILE_NAMES", PROPERTY_VALUE = sFirst });
                // A single name yields the path of a copy under the vault, not of the log itself.
                string sCopy = (string)oDb.Radar.DownloadErrorlogs(oRequest).DataList["FILE_PATH"][0][0].Value;
                Assert.StartsWith(Path.Combine(oDb.Folder, "vault"), sCopy);
                Assert.Equal("first log", File.ReadAllText(sCopy));

                oRequest.objectProperties[0].PROPERTY_VALUE = new List<string> { sFirst, sSecond };
                // A list of names yields one zip path, and its entries keep only the file names,
                // not their folders.
                string sZip = (string)oDb.Radar.DownloadErrorlogs(oRequest).DataList["FILE_PATH"][0][0].Value;
                using (ZipArchive oZip = ZipFile.OpenRead(sZip))
                    Assert.Equal(new[] { "test-first.txt", "test-second.txt" }, oZip.Entries.Select(e => e.Name).OrderBy(n => n));
                Assert.Equal((int)CEnumerator.ProcessStatus.Succeeded, oDb.Baton.Messages.ProcessStatus);

                // A file outside the error-log folders is not handed out, alone or among logs.
                foreach (object oValue in new object[] { sOutside, new List<string> { sFirst, sOutside } })
                {
                    oRequest.objectProperties[0].PROPERTY_VALUE = oValue;
                    Assert.Empty(oDb.Radar.DownloadErrorlogs(oRequest).DataList);
                    Assert.Equal((int)CMsgManager.Messages_Radar.ErrorDownloadingFile, oDb.Baton.Messages.Last().Number);
                }

                // A log name that does not exist fails with the same download error.
                oRequest.objectProperties[0].PROPERTY_VALUE = Path.Combine(sFolder, "missing.txt");
                Assert.Empty(oDb.Radar.DownloadErrorlogs(oRequest).DataList);
                Assert.Equal((int)CMsgManager.Messages_Radar.ErrorDownloadingFile, oDb.Baton.Messages.Last().Number);

                // A null request leaves the general Error message, and the overall process status
                // turns Failed.
                Assert.Empty(oDb.Radar.DownloadErrorlogs(null).DataList);
                Assert.Equal((int)CMsgManager.Messages_Radar.Error, oDb.Baton.Messages.Last().Number);
                Assert.Equal((int)CEnumerator.ProcessStatus.Failed, oDb.Baton.Messages.ProcessStatus);
            }
            finally
            {
                File.Delete(sFirst);
                File.Delete(sSecond);
            }
        }
    }
}
