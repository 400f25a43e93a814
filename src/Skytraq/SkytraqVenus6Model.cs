using System;
using System.IO;
using LoggerLib.Cmds;

namespace LoggerLib.Skytraq
{
    /// <summary>
    /// Skytraq Venus6 specific model. It does most of the handling of GPS specific messages.
    /// </summary>
    public class SkytraqVenus6Model : DeviceModel
    {
        private DeviceContext dc;

        // verify these once we get the device memory responce
        public int memUsed;

        private int TotalSectors;
        private int SectorsLeft;

        // These will updated be once we get the device memory response
        public int MaxTime;

        public int MinTime;
        public int MaxDistance;
        public int MinDistance;
        public int MinSpeed;
        public int MaxSpeed;
        public bool IsDataLogEnabled;
        public bool IsLogOverwriteMode;

        internal bool IsLogDownloadOngoing;
        Stream logStream;
        int currentPointer;
        public int memSize;
        int startAddrDownload;
        int endAddrDownload;
        public int InitialisationEquivalent = 8000;
        bool IsSmartDownload = true;
        int requestBlockSize = 4096;

        /// <summary>
        /// Every packet the context receives from now on is routed through context_DataPacketEvent.
        /// </summary>
        public SkytraqVenus6Model(DeviceContext dc)
        {
            this.dc = dc;
            this.dc.RcvdDataPacketEvent +=
                new EventHandler<RcvdDataPacketEventArgs>(context_DataPacketEvent);
        }

        /// <summary>
        /// Transport messages carry acknowledgements and log status, and log blocks carry
        /// downloaded memory. Any other packet is only logged.
        /// </summary>
        void context_DataPacketEvent(object sender, RcvdDataPacketEventArgs e)
        {
            LoggerLibUtils.debugInfo(e.Packet.ToString(), null);
            if (e.Packet is SkytraqTransportMessageModel)
            {
                analyseResponse(e.Packet as SkytraqTransportMessageModel);
            }
            else if (e.Packet is SkytraqLogBlock)
            {
                analyseLogBlock(e.Packet as SkytraqLogBlock);
            }
        }

        /// <summary>
        /// Matches a sent binary command by its command byte, so one acknowledgement removes the
        /// sent command with that id.
        /// </summary>
        private class SkytraqVisitor : CmdVisitor
        {
            readonly byte cmd;

            public SkytraqVisitor(byte cmd)
            {
                this.cmd = cmd;
            }

            public bool IsAcknowledgeOf(DeviceCommand cmd)
            {
                return cmd is SkytraqBinCommand && ((SkytraqBinCommand)cmd).cmd == this.cmd;
            }
        }

        /// <summary>
        /// The first body byte is the id of the command being answered. An empty body is ignored.
        /// </summary>
        void handleAcknowledge(SkytraqTransportMessageModel msg, bool isAcknowledged)
        {
            byte[] b = msg.MessageBody;
            if (b.Length >= 1)
            {
                byte ackedMessageId = b[0];
                switch (ackedMessageId)
                {
                    // Ids 0x00 and 0x1D are left in the queue here; the pending 0x1D command is
                    // removed when each log block arrives.
                    case 0x00:
                    case 0x1D:
                        break;
                    default:
                        dc.cmdQueue.removeFromSentCmds(new SkytraqVisitor(ackedMessageId));
                        break;
                }
            }
        }

        void analyseResponse(SkytraqTransportMessageModel msg)
        {
            switch (msg.MessageID)
            {
                case 0x83: // acknowledge
                    {
                        handleAcknowledge(msg, true);
                        break;
                    }
                case 0x84: // not acknowledge
                    {
                        handleAcknowledge(msg, false);
                        break;
                    }
                case 0x94: // log status
                    {
                        // Needs 34 bytes: 4 for used memory, 2 for sectors left, 2 for total
                        // sectors, six 4-byte limits and 2 flag bytes. All multi-byte values are
                        // little-endian.
                        if (msg.MessageBody.Length >= 34)
                        {
                            byte[] body = msg.MessageBody;
                            int p = 0;
                            this.memUsed = body[p++] | (body[p++] << 8) | (body[p++] << 16) | (body[p++] << 24);
                            this.SectorsLeft = body[p++] | (body[p++] << 8);
                            this.TotalSectors = body[p++] | (body[p++] << 8); // number of sectors
                            if (TotalSectors != 0)
                            {
                                // Sectors are 4096 bytes. Used bytes are whole sectors used plus
                                // the low 12 bits of the raw count. Example: total 255, left 250,
                                // low bits 0x100 gives 5*4096 + 256 = 20736.
                                this.memUsed = ((this.TotalSectors - this.SectorsLeft) << 12) + (this.memUsed & (4096 - 1));
                            }
                            else
                            {
                                // With no sector count, the raw value is rounded up to a 1 MiB
                                // multiple less 8192. Example: raw 2,000,000 becomes 2,097,152 -
                                // 8192 = 2,088,960, which is 510 sectors, so TotalSectors = 509.
                                this.memUsed = (int)(this.memUsed + (1048576 - 1) & (0xFFF00000)) - 8192;
                                this.TotalSectors = (this.memUsed >> 12) - 1;
                            }
                            // Counts TotalSectors + 1 sectors of 4096 bytes. Example: 255 gives
                            // 1,048,576.
                            this.memSize = (this.TotalSectors + 1) << 12;

                            // Six 32-bit limits follow in this order: max then min time, max then
                            // min distance, max then min speed.
                            MaxTime = body[p++] | (body[p++] << 8) | (body[p++] << 16) | (body[p++] << 24);
                            MinTime = body[p++] | (body[p++] << 8) | (body[p++] << 16) | (body[p++] << 24);
                            MaxDistance = body[p++] | (body[p++] << 8) | (body[p++] << 16) | (body[p++] << 24);
                            MinDistance = body[p++] | (body[p++] << 8) | (body[p++] << 16) | (body[p++] << 24);
                            MaxSpeed = body[p++] | (body[p++] << 8) | (body[p++] << 16) | (body[p++] << 24);
                            MinSpeed = body[p++] | (body[p++] << 8) | (body[p++] << 16) | (body[p++] << 24);
                            // Any non-zero flag byte means true.
                            IsDataLogEnabled = !body[p++].Equals(0);
                            IsLogOverwriteMode = !body[p++].Equals(0);
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Only records the download range and posts LOG_DOWNLOAD_STARTED; no request is sent here.
        /// Data written to logStream starts at the sector boundary at or below startAddr, not at
        /// startAddr itself.
        /// </summary>
        public void initLogDownload(Stream logStream, int startAddr, int endAddr, int logRequestStep, bool isSmart)
        {
            IsLogDownloadOngoing = true;
            this.logStream = logStream;
            // Move the read pointer to the start address
            currentPointer = startAddr >> 12 << 12; // sector must start on 4096 boundary
            startAddrDownload = startAddr;
            endAddrDownload = endAddr;

            // hopefully don't need to worry about input variants for Skytraq - might have to set these properties in the Readerstate
            this.requestBlockSize = logRequestStep;
            ((SkytraqBinReaderState)dc.state).logPayloadSize = logRequestStep;
            this.IsSmartDownload = isSmart;
            postEvent(GpsEvent.LOG_DOWNLOAD_STARTED);
        }
        /// <summary>
        /// Blocks are appended in arrival order and advance currentPointer by their length. Without
        /// a stream the data is dropped, but the download still continues.
        /// </summary>
        void analyseLogBlock(SkytraqLogBlock block)
        {
            currentPointer += block.data.Length;
            // write into file 
            if (logStream != null)
            {
                logStream.Write(block.data, 0, block.data.Length);
                postEvent(GpsEvent.DOWNLOAD_STATE_CHANGE);
            }
            actOnLogBlockReceived(block);
        }

        public int LogDownloadProgressPercent
        {
            get
            {
                // InitialisationEquivalent is added to both sides, so progress starts above zero.
                // Example: start 0, end 40959, current 20480, extra 8000 gives 100*28480/48959 =
                // 58. Raising endAddrDownload later can lower the percentage.
                int size = endAddrDownload - startAddrDownload + InitialisationEquivalent;
                int percentDone = 0;
                if (size != 0)
                {
                    percentDone = 100 * (currentPointer - startAddrDownload + InitialisationEquivalent) / size;
                }
                return percentDone;
            }
        }
        void actOnLogBlockReceived(SkytraqLogBlock block)
        {
            // if download is still ongoing...
            if (IsLogDownloadOngoing)
            {
                // kill the current command, which was timing the packets
                dc.cmdQueue.removeFromSentCmds(new SkytraqVisitor(0x1D));
                // currentPointer has already been advanced past this block.
                bool isMore = currentPointer < endAddrDownload;

                // when smart downloading, and we're at the last block in the log...
                // move the goal to 2 sectors later (8KB), and request those sectors as well
                if (!isMore && IsSmartDownload && currentPointer < memSize)
                {
                    // check last block of data
                    bool emptyFlag = true;
                    // block.data must hold at least 18 bytes. If all of its last 18 bytes are
                    // 0xFF, the log is treated as ended.
                    for (int i = block.data.Length - 18; i < block.data.Length; i++)
                    {
                        if (!(emptyFlag = block.data[i] == 0xFF)) break;
                    }
                    // if there are still invalid entries, keep on looking
                    if (!emptyFlag)
                    {
                        // Extends the target by two sectors (8192 bytes). requestLogData clamps
                        // the request to memSize.
                        endAddrDownload += 8192;
                        isMore = true;
                    }
                }
                if (isMore)
                {
                    requestLogData();
                    postEvent(GpsEvent.DOWNLOAD_STATE_CHANGE);
                }
                else
                {
                    IsLogDownloadOngoing = false;
                }
                // requestLogData has posted the end itself when it found nothing left to ask for.
                if (!isMore)
                {
                    notifyDownloadEnded(true);
                }
            }
        }

        /// <summary>
        /// LOG_DOWNLOAD_DONE is always posted. LOG_DOWNLOAD_SUCCESS is posted before it only when
        /// success is true.
        /// </summary>
        private void notifyDownloadEnded(bool success)
        {
            if (success)
            {
                postEvent(GpsEvent.LOG_DOWNLOAD_SUCCESS);
            }
            postEvent(GpsEvent.LOG_DOWNLOAD_DONE);
        }
        /// <summary>
        /// Sector numbers are 16-bit, so currentPointer must stay below 65536 sectors.
        /// </summary>
        internal void requestLogData()
        {
            // Given the current block pointer, and the total byte count - issue a 
            // GET_LOGAGER_MEMORY request.
            ushort startSector = (ushort)(currentPointer >> 12);
            // Asks for requestBlockSize/4096 sectors. Example: pointer 8192 and step 4096 give
            // sectors 2 to 3. A step under 4096 still asks for one sector.
            ushort endSector = (ushort)(startSector + (requestBlockSize >> 12));
            if (startSector == endSector)
            {
                endSector++;
            }

            // adjust end sector, in smart download mode this may exceed the memory size
            if (endSector > memSize >> 12)
            {
                // Example: memSize 1,048,576 caps endSector at 256.
                endSector = (ushort)Math.Min(endSector, memSize >> 12);
            }

            // adjust the end sector to be max of the requested end address, as long as we don't
            // bypass the memory buffer size. Cases:
            //  smart download - adjust to be at endAddrDownload, which is memSize
            if (endSector > ((endAddrDownload >> 12) + 1))
            {
                // endSector is one past the sector that holds endAddrDownload. Example: end 40959
                // gives 10.
                endSector = (ushort)((endAddrDownload >> 12) + 1);
            }

            // if the start sector equals the end sector, then we've nothing to download - flag as successful!
            if (startSector == endSector)
            {
                // Nothing is left to request, so the download counts as successful.
                IsLogDownloadOngoing = false;
            }
            else
            {
                // Last byte of the requested sectors. Example: endSector 3 gives 12287. Raising
                // endAddrDownload to it means whole sectors are always fetched.
                int extEndAddr = (endSector << 12) - 1;
                if (extEndAddr > endAddrDownload)
                {
                    endAddrDownload = extEndAddr;
                }
                // Flag this as download is still Ongoing
                IsLogDownloadOngoing = true;

                dc.execute(new SkytraqCmdGetLogSector(startSector, endSector));
            }

            // if the process has ended for whatever reason, either as a result of an error
            // or a successful termination - flag this event.
            if (!IsLogDownloadOngoing)
            {
                notifyDownloadEnded(true);
            }
        }

        /// <summary>
        /// Every event goes out through dc.OnLoggerEvent with only its type set.
        /// </summary>
        public void postEvent(GpsEvent evtType)
        {
            LoggerEventArgs lev = new LoggerEventArgs();
            lev.type = evtType;
            dc.OnLoggerEvent(lev);
        }
    }
}
