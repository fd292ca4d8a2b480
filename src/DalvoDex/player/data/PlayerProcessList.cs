/*
 * Tracks the external player processes this app starts. The start methods take the next port from
 * a counter seeded from iniFileInfo and launch the media player with port, mode, id and file name
 * as arguments, recording only launches that succeed. The close methods remove an entry and clear
 * isPlaying and isLoad on its favorite or group. allEnd sends every live player an end message
 * over TCP, then pumps UI events until the list is empty, killing whatever remains once a time
 * allowance runs out. isPlayerRunCheck caps how many players may run at once unless the
 * share-level check passes.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;

using DalvoDex.player.utils;
using DalvoDex.player.message;

namespace DalvoDex.player.data
{
    public class PlayerProcessList
    {
        private const string HISTORY_ENGINE = "recordplay_engine.exe";
        private const string SERVICE_NAME_BASE = "realiveservice";

        /// <summary>
        /// Caps used by isPlayerRunCheck when the share-level check fails: one group player, or two
        /// favorite and newplay players together.
        /// </summary>
        private const int noLicenceMaxGroupCount = 1;
        private const int noLicenceMaxFavoriteCount = 2;


        public List<PlayerProcessInfo> processList { get; set; }

        /// <summary>
        /// The next port to hand out. It goes up on every start attempt, even when the launch
        /// fails, so no port is given twice by one instance.
        /// </summary>
        private int maxTcpPort;

        /// <summary>
        /// Taken by closePlayerProcess(int) and by checkProcess around their removals.
        /// </summary>
        private object lockObj;

        private DalvoDexControl tcControl;

        public PlayerProcessList()
        {
            this.processList = new List<PlayerProcessInfo>();

            this.tcControl = DalvoDexControl.getInstance();

            // Requires DalvoDexControl.initialize to have set iniFileInfo already; otherwise
            // getInstance returns null and this line throws.
            this.maxTcpPort = tcControl.iniFileInfo.playerTcpPort;

            this.lockObj = new object();
        }

        public PlayerProcessInfo startPlayerProcess(FavoriteInfo favoriteInfo)
        {
            PlayerProcessInfo playerProcess = new PlayerProcessInfo(favoriteInfo) ;

            Process process = new Process();

            string mediaPlayerPath = DalvoDexUtils.getMediaPlayerPath();
            // With playerTcpPort 27001, the first player gets 27001 and the next 27002, whether or
            // not the first launch worked.
            int port = maxTcpPort;
            maxTcpPort++;

            string argument = "";
            // isTmp selects the newplay mode. Port 27001 with favorite id 5 yields the arguments
            // 27001 favorite 5 "file". The file name is quoted so that a path with spaces stays a
            // single argument.
            if(favoriteInfo.isTmp)
            {
                playerProcess.procType = PlayerProcessTypeEnum.newplay;
                argument = port.ToString() + " new  \"" + 
                    favoriteInfo.favoriteFileName + "\"";
            }
            else
            {
                playerProcess.procType = PlayerProcessTypeEnum.favorite;
                argument = port.ToString() + " favorite " +
                    favoriteInfo.favoriteId
                    + " \"" + favoriteInfo.favoriteFileName + "\"";
            }

            process = ProcessUtils.GetApplicationProcess(mediaPlayerPath, argument);
              // On a failed launch nothing is recorded, but the port is already used up.
              if (process == null)
              {
                  return null;
              }

            playerProcess.playerProcess = process;
            playerProcess.tcpPort = port;

            this.processList.Add(playerProcess);

            return playerProcess;
        }

        public PlayerProcessInfo startPlayerProcess(ContinuousGroupInfo groupInfo)
        {
            PlayerProcessInfo playerProcess = new PlayerProcessInfo(groupInfo);

            playerProcess.procType = PlayerProcessTypeEnum.group;
            Process process = new Process();

            string mediaPlayerPath = DalvoDexUtils.getMediaPlayerPath();
            int port = maxTcpPort;
            maxTcpPort++;


            string argument = "";
            // With port 27002 and group id 3 this yields 27002 group 3 "file".
            argument = port.ToString() + " group " +
                groupInfo.groupId
                + " \"" + groupInfo.groupFileName + "\"";

            process = ProcessUtils.GetApplicationProcess(mediaPlayerPath, argument);

            if (process == null)
            {
                return null;
            }

            playerProcess.playerProcess = process;
            playerProcess.tcpPort = port;

            this.processList.Add(playerProcess);

            return playerProcess;
        }

        /// <summary>
        /// Compares by reference, not by value, and returns the first match or null.
        /// </summary>
        public PlayerProcessInfo getPlayerProcessInfo(FavoriteInfo favoriteInfo)
        {
            PlayerProcessInfo info = null;

            foreach (PlayerProcessInfo playerProcess in this.processList)
            {
                if (playerProcess.favoriteInfo == favoriteInfo)
                {
                    info = playerProcess;
                    break;
                }
            }

            return info;
        }

        /// <summary>
        /// Ports handed out by this instance are distinct, so at most one entry matches. Returns
        /// null for an unknown port.
        /// </summary>
        public PlayerProcessInfo getPlayerProcessInfo(int tcpPort)
        {
            PlayerProcessInfo info = null;

            foreach (PlayerProcessInfo playerProcess in this.processList)
            {
                if (playerProcess.tcpPort == tcpPort)
                {
                    info = playerProcess;
                    break;
                }
            }

            return info;
        }

        /// <summary>
        /// An unknown port does nothing. A newplay entry is removed without touching any favorite
        /// or group flags, because neither applies to it.
        /// </summary>
        public void closePlayerProcess(int tcpPort)
        {
            lock (this.lockObj)
            {

                PlayerProcessInfo target = null;

                foreach (PlayerProcessInfo process in this.processList)
                {
                    if (process.tcpPort == tcpPort)
                    {
                        target = process;
                        break;
                    }
                }

                if (target != null)
                {
                    this.processList.Remove(target);

                    if (target.procType == PlayerProcessTypeEnum.favorite)
                    {
                        target.favoriteInfo.isPlaying = false;
                        target.favoriteInfo.isLoad = false;
                    }
                    else if (target.procType == PlayerProcessTypeEnum.group)
                    {
                        target.groupInfo.isPlaying = false;
                        target.groupInfo.isLoad = false;
                    }


                }
            }
        }

        /// <summary>
        /// Does not take the lock itself; checkProcess holds it around this call. Flags are reset
        /// even if the entry was no longer in the list.
        /// </summary>
        public void closePlayerProcess(PlayerProcessInfo targetInfo)
        {
            this.processList.Remove(targetInfo);
            if (targetInfo.procType == PlayerProcessTypeEnum.favorite)
            {
                targetInfo.favoriteInfo.isPlaying = false;
                targetInfo.favoriteInfo.isLoad = false;
            }
            else if (targetInfo.procType == PlayerProcessTypeEnum.group)
            {
                targetInfo.groupInfo.isPlaying = false;
                targetInfo.groupInfo.isLoad = false;
            }
        }

        public void allEnd()
        {
            for (int i = 0; i < this.processList.Count; i++)
            {
                PlayerProcessInfo info = this.processList[i];

                // Players that have already exited are dropped without a message. i-- makes the
                // loop re-check the element that shifted into slot i.
                if (info.playerProcess.HasExited)
                {
                    this.processList.Remove(info);
                    i--;
                    continue;
                }

                // Each end message is built with the main TCP port from iniFileInfo and sent to
                // the player's own port.
                PlayerEndMessage message = new PlayerEndMessage(
                    this.tcControl.iniFileInfo.mainTcpPort);

                message.sendTcp(info.tcpPort);

            }

            DateTime dt = DateTime.Now;
            // The allowance is 5 seconds plus 5 for each player still listed. Three players give
            // 20 seconds, measured from dt.
            double limitCount = 5 + this.processList.Count * 5;

            // Ends only once the list is empty. That happens through closes that run during
            // DoEvents or through the forced kill below.
            while (this.processList.Count > 0)
            {
                if ((DateTime.Now - dt).TotalSeconds >= limitCount)
                {
                    for (int j = 0; j < this.processList.Count; j++)
                    {
                        PlayerProcessInfo info = this.processList[j];
                        // Kill, then closePlayerProcess removes the entry. j-- holds the index at
                        // 0, so this drains the whole list in one pass.
                        info.playerProcess.Kill();
                        closePlayerProcess(info);
                        j--;
                    }
                }

                // Lets queued UI and event work run between checks. The loop does not sleep.
                System.Windows.Forms.Application.DoEvents();
            }
        }

        public bool isPlaying(FavoriteInfo favoriteInfo)
        {
            return false;
        }

        /// <summary>
        /// Sends one OptionModifyMessage per listed player, each to that player's port and built
        /// with the main port.
        /// </summary>
        public void sendOptionInfo(OptionInfo optionInfo)
        {
            foreach (PlayerProcessInfo info in this.processList)
            {
                OptionModifyMessage message = new OptionModifyMessage(
                    this.tcControl.iniFileInfo.mainTcpPort,
                    optionInfo);

                message.sendTcp(info.tcpPort);
            }
        }

        private void removeProcess(FavoriteInfo favoriteInfo)
        {
            PlayerProcessInfo playProcessInfo = this.getPlayerProcessInfo(favoriteInfo);

            if (playProcessInfo != null)
            {
                this.processList.Remove(playProcessInfo);
            }
        }

        /// <summary>
        /// Counts newplay entries whose process is still running. Exited entries stay in the list
        /// until checkProcess or a close removes them.
        /// </summary>
        public int countNewPlayList()
        {
            int num = 0;

            foreach (PlayerProcessInfo process in this.processList)
            {
                if (process.procType == PlayerProcessTypeEnum.newplay)
                {
                    if (process.playerProcess.HasExited == false)
                        num++;
                }
            }

            return num;
        }

        public List<PlayerProcessInfo> getNewPlayList()
        {
            List<PlayerProcessInfo> newPlayList = new List<PlayerProcessInfo>();

            foreach (PlayerProcessInfo process in this.processList)
            {
                if (process.procType == PlayerProcessTypeEnum.newplay)
                {
                    if (process.playerProcess.HasExited == false)
                        newPlayList.Add(process);
                }
            }

            return newPlayList;
        }

        /// <summary>
        /// Sweeps out exited players, resetting their flags, and returns how many entries remain.
        /// </summary>
        public int checkProcess()
        {
            for (int i = 0; i < this.processList.Count; i++)
            {
                PlayerProcessInfo playerInfo = this.processList[i];
                // i-- after a removal, because the later elements shift down one slot.
                if (this.processList[i].playerProcess.HasExited)
                {
                    lock (this.lockObj)
                    {
                        closePlayerProcess(playerInfo);
                        i--;
                    }
                }
            }

            return this.processList.Count;
        }

        public bool isPlayerRunCheck(PlayerProcessTypeEnum playMode)
        {
            bool isPlayerRun = true;

            int groupNum = 0;
            int normalNum = 0;

            // When the share-level check passes, no limit applies and the result stays true.
            if (!ShareCodeUtils.isShareLevel6(tcControl.optionInfo))
            {

                foreach (PlayerProcessInfo info in this.processList)
                {
                    switch (info.procType)
                    {
                        case PlayerProcessTypeEnum.favorite:
                            normalNum++;
                            break;
                        case PlayerProcessTypeEnum.group:
                            groupNum++;
                            break;
                        case PlayerProcessTypeEnum.newplay:
                            normalNum++;
                            break;
                    }
                }

                // A favorite or newplay start is refused if any group is running, or if two
                // favorite or newplay players already run. For example, one favorite plus one
                // newplay gives normalNum 2, so the result is false.
                if (playMode == PlayerProcessTypeEnum.favorite
                    || playMode == PlayerProcessTypeEnum.newplay)
                {
                    if (groupNum >= noLicenceMaxGroupCount)
                    {
                        isPlayerRun = false;
                    }
                    else if (normalNum >= noLicenceMaxFavoriteCount)
                    {
                        isPlayerRun = false;
                    }
                }
                else if (playMode == PlayerProcessTypeEnum.group)
                {
                    // A group start is refused if a group or any single normal player is already
                    // running.
                    if (groupNum >= noLicenceMaxGroupCount
                        || normalNum >= 1)
                    {
                        isPlayerRun = false;
                    }
                }
            }

            return isPlayerRun;
        }
    }
}
