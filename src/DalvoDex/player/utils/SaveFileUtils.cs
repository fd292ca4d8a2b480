using System;
using System.IO;

namespace DalvoDex.player.utils
{
    public class SaveFileUtils
    {
        public delegate void FileSaveDelegate(string stFileName);

        /// <summary>
        /// saveDelegate writes while a ".lock" file blocks other saves and the previous file waits
        /// as ".old". On success ".old" is deleted. On failure the new file is removed and ".old"
        /// is moved back.
        /// </summary>
        public static void saveToFile(string stTitle, string stFileName, FileSaveDelegate saveDelegate)
        {
            string stLock = stFileName + ".lock";
            string stBak = stFileName + ".old";

            FileStream fsLockFile = null;
            bool bLockFileCreate = false;

            // Any existing lock, including one left behind by an interrupted save, makes every
            // save fail until it is removed.
            if (File.Exists(stLock))
            {
                throw new Exception("ファイル保存中なので、保存できません。（ファイル：" + stTitle + "）");
            }

            bool bError = false;
            bool bExistOld = false;

            try
            {
                fsLockFile = File.Create(stLock);
                bLockFileCreate = true;

                if (File.Exists(stFileName))
                {
                    bExistOld = true;
                    File.Move(stFileName, stBak); // 古いファイルをリネーム
                }

                saveDelegate(stFileName);
            }
            catch (Exception)
            {
                bError = true;
                // The caught exception is replaced; the new message carries only stTitle.
                throw new Exception("ファイル保存に失敗しました。（ファイル：" + stTitle + "）");
            }
            finally
            {
                if (bError)
                {
                    if (bExistOld)
                    {
                        if (File.Exists(stFileName))
                        {
                            File.Delete(stFileName);
                        }

                        File.Move(stBak, stFileName);
                    }
                }
                else
                {
                    if (bExistOld)
                    {
                        File.Delete(stBak);
                    }
                }

                // The lock is closed and deleted only if this call created it, so a lock owned by
                // another save is left in place.
                if (bLockFileCreate)
                {
                    if (fsLockFile != null)
                    {
                        fsLockFile.Close();
                    }

                    File.Delete(stLock);
                }
            }
        }
    }
}
