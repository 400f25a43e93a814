/*
 * Downloads an MTK device's log memory into a stream, as a state machine over a private context
 * object. getLogInit records the request and enters the start state. Each call to run then picks
 * the next step: starting the download, optionally after comparing one block of device data with
 * the file already in the stream, or requesting further chunks through readLog. analyzeLogPart
 * receives each reply as a hex string, writes a matching chunk to the stream and advances the read
 * address. endGetLog closes the stream, restarts logging if it had been stopped, and posts the
 * result events. Only run takes the lock.
 */
using System;
using System.IO;
using LoggerLib.Common;
using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    public class MTKLogDownloadHandler {

	    /// <summary>
	    /// Values of logContext.logState. NOLOGGING is idle. START waits for run to begin the
	    /// download. CHECK waits for the verification block. ACTIVE and RECOVER request and receive
	    /// chunks. DATA_NOT_SAME waits for replyToOkToOverwrite. FAILED ends with a fail event at
	    /// the next run that finds no command outstanding.
	    /// </summary>
	    private const int C_LOG_NOLOGGING = 0;
	    private const int C_LOG_CHECK = 1;
	    private const int C_LOG_ACTIVE = 2;
	    private const int C_LOG_RECOVER = 3;

	    private const int C_LOG_START = 5;
        private const int C_LOG_DATA_NOT_SAME_WAITING_FOR_REPLY = 6;
        private const int C_LOG_FAILED = 7;


        private const int C_BLOCKVERIF_START = 512; // used to read a later part of the log head
        /// <summary>
        /// Verification compares 512 bytes read from device address 512 with the same range of the
        /// existing file.
        /// </summary>
        private const int C_BLOCKVERIF_SIZE = 512;
        /// <summary>
        /// Largest piece written to the stream in one Write call. It is also the size of the buffer
        /// for decoded reply data and the request size cap while recovering.
        /// </summary>
        private const int C_MAX_FILEBLOCK_WRITE = 2048;
        

        /// <summary>
        /// All download state lives in this one object, so a handler serves one download at a time,
        /// and a new getLogInit overwrites the fields of the previous one.
        /// </summary>
        private readonly MTKLogDownloadContext logContext = new MTKLogDownloadContext();
        private readonly object lockObject = new object();

        public MTKLogDownloadHandler(DeviceContext context) {
            logContext.dc = context;
        }
        
        /// <summary>
        /// Only records the request and moves to C_LOG_START. No read is sent until run finds the
        /// command queue empty and calls realDownloadStart.
        /// </summary>
        public void getLogInit(Stream logStream, int startAddr, int endAddr, int requestStep, bool isSmart, bool disableLogging) {
            logContext.logStream = logStream;
            logContext.startAddr = startAddr;
            logContext.endAddr = endAddr;
            logContext.logRequestStep = requestStep;
            logContext.isSmart = isSmart;
            logContext.disableLogging = disableLogging;
            logInit(logContext);
        }

        private static void logInit(MTKLogDownloadContext logContext) {
            if (logContext.logState == C_LOG_NOLOGGING) {
                // The logging state is captured only when idle, so a repeated request keeps the
                // value from the first one; endGetLog uses it to decide whether to restart
                // logging.
                logContext.loggingIsActiveBeforeDownload = logContext.mtkM.IsLoggingActive;
                if (logContext.disableLogging && logContext.loggingIsActiveBeforeDownload) {
                    logContext.dc.execute(new MTKActionCommand(ActionCommandType.STOPLOG));
                    logContext.dc.execute(new MTKRequestDataCommand(MTKProperty.DATA_LOG_STATUS));
                }
            }
            logContext.postEvent(GpsEvent.LOG_DOWNLOAD_STARTED);
            if (LoggerLibUtils.IsDebug) {
                LoggerLibUtils.debugInfo(string.Format("{0}ownload request from {1:X8} to {2:X8}", logContext.isSmart ? "Smart d" : "D", logContext.startAddr,
                        logContext.endAddr), null);
            }
            // download single log block or complete log
            logContext.logDownloadStartAddr = logContext.startAddr;
            // Rounds the end up to the last byte of its 64 KiB block. Example: endAddr 0x12345
            // gives (0x12345 + 0xFFFF) & 0x7FFF0000 = 0x20000, minus 1 is 0x1FFFF.
            logContext.logDownloadEndAddr = (logContext.endAddr + 0xffff & 0x7fff0000) - 1;
            logContext.logNextReqAddr = logContext.logDownloadStartAddr;
            logContext.logNextReadAddr = logContext.logDownloadStartAddr;
            // Read-ahead is turned off when one request step is larger than a stream write block.
            // Otherwise the count comes from the context property, which gives 0 when unset.
            if (logContext.logRequestStep > C_MAX_FILEBLOCK_WRITE) {
                logContext.usedLogRequestAhead = 0;
            } else {
                logContext.usedLogRequestAhead = logContext.logRequestAhead;
            }
            logContext.mtkM.IsLogOrEraseOngoing = true;
            logContext.logState = C_LOG_START;
        }

        private void realDownloadStart() {
            try {
                // A smart download resumes an existing file of at least 1 KiB instead of starting
                // over. A shorter stream, or a non-smart request, is downloaded from startAddr.
                if (logContext.isSmart && logContext.logStream.Length >= 1024) {

                    int lastMegStart = 0;
                    bool dataFound;

                    byte[] buf = new byte[1024];
                    // Steps through the file in 64 KiB blocks while a block's first two bytes are
                    // not both 0xFF and the next block start stays within the file length rounded
                    // down to 64 KiB. Example: for a 0x25000-byte file whose blocks at 0, 0x10000
                    // and 0x20000 all begin with data, lastMegStart ends at 0x30000.
                    do {
                        logContext.logStream.Seek(lastMegStart, SeekOrigin.Begin); // start of the block
                        int n = logContext.logStream.Read(buf, 0, buf.Length);
                        dataFound = n >= 2;
                        if(dataFound)
                            dataFound = (buf[0] != 0xff || buf[1] != 0xff);
                        if(dataFound) {
                            lastMegStart += 0x10000; // next block to look for data
                            dataFound = (lastMegStart) <= (logContext.logStream.Length & 0x7fff0000);
                        }
                    } while (dataFound);

                    // Reached when the scan stepped past the file length, that is when every block
                    // checked began with data. Reading then resumes at the start of the last,
                    // partly covered 64 KiB block: 0x20000 in the example above.
                    if (lastMegStart > logContext.logStream.Length) {
                        // file has only empty data, start from last meg boundary
                        logContext.logNextReadAddr = (int) (logContext.logStream.Length & 0x7fff0000); 
                        logContext.logNextReqAddr = logContext.logNextReadAddr;
                    } else { 
                        // skip "non-read/unfinished" data read blocks
                        logContext.logNextReadAddr = lastMegStart + C_BLOCKVERIF_START;
                        dataFound = true;
                        byte[] compare = new byte[C_BLOCKVERIF_SIZE];

                        // Scans forward in 512-byte rows, starting 512 bytes into the block that
                        // began with 0xFF 0xFF. It stops at the first row that is entirely 0xFF or
                        // at a short read.
                        do {
                            logContext.logStream.Seek(logContext.logNextReadAddr, SeekOrigin.Begin);
                            int n = logContext.logStream.Read(compare, 0, compare.Length);

                            dataFound = (n >= C_BLOCKVERIF_SIZE);

                            if (dataFound) {
                                for (int i = 0; dataFound && i < C_BLOCKVERIF_SIZE; i++) {
                                    dataFound = compare[i] == 0xff;
                                }
                                dataFound = !dataFound;
                                if (dataFound) {
                                    logContext.logNextReadAddr += C_BLOCKVERIF_SIZE;
                                }
                            }
                        } while (dataFound);
                        // Backs up one row, so the last row that held data is fetched again. If
                        // the first row checked was already empty, reading resumes at lastMegStart
                        // itself.
                        logContext.logNextReadAddr -= C_BLOCKVERIF_SIZE;
                        logContext.logNextReqAddr = logContext.logNextReadAddr; // start one row before
                    }
                    // Uses the same round-up as logInit: the download end is extended to the end
                    // of the 64 KiB block holding the resume address, and is never shortened.
                    int endOfReadableBlocks = (logContext.logNextReadAddr + 0xffff & 0x7fff0000) - 1;
                    if (endOfReadableBlocks > logContext.logDownloadEndAddr) {
                        if (LoggerLibUtils.IsDebug) {
                            LoggerLibUtils.debugInfo(string.Format("Adjusted end address from {0:X8} to {1:X8}", logContext.logDownloadEndAddr,
                                endOfReadableBlocks), null);
                        }
                        logContext.logDownloadEndAddr = endOfReadableBlocks;
                    }
                    logContext.expectedResult = new byte[C_BLOCKVERIF_SIZE]; // start checking one line before, to make sure PMTK001 is the right one
                    // The code reads 1024 bytes from file offset 512 but keeps only the first 512,
                    // so the expected data is file bytes 512 to 1023. These match the device block
                    // that requestCheckBlock asks for.
                    byte[] tmpEx = new byte[C_BLOCKVERIF_SIZE + C_BLOCKVERIF_START];
                    logContext.logStream.Seek(C_BLOCKVERIF_START, SeekOrigin.Begin);
                    logContext.logStream.Read(tmpEx, 0, tmpEx.Length);
                    for (int i = logContext.expectedResult.Length - 1; i >= 0; i--) {
                        logContext.expectedResult[i] = tmpEx[i];
                    }
                    logContext.logState = C_LOG_CHECK;

                    // The queue timeout is reset before the check read is sent. The download
                    // proper starts only when analyzeLogPart finds that the reply matches.
                    logContext.dc.cmdQueue.resetTimeOut();

                    requestCheckBlock();
                }
                if (logContext.dc.state is NMEAReaderState) {
                    ((NMEAReaderState) logContext.dc.state).IsIgnorePositionNMEA = true;
                }
                // Without a smart check the state goes straight to ACTIVE, and the next run sends
                // the chunk requests.
                if (logContext.logState != C_LOG_CHECK) {
                    if (LoggerLibUtils.IsDebug) {
                        LoggerLibUtils.debugInfo(string.Format("Starting download from {0:X8} to {1:X8}", logContext.logNextReadAddr, logContext.logDownloadEndAddr), null);
                    }
                    logContext.logState = C_LOG_ACTIVE;
                }
                if (logContext.logState == C_LOG_NOLOGGING) {
                    logContext.postEvent(GpsEvent.LOG_DOWNLOAD_DONE);
                }
            } catch (LoggerException) {
                logContext.logState = C_LOG_NOLOGGING;
                logContext.mtkM.IsLogOrEraseOngoing = false;
                logContext.postEvent(GpsEvent.LOG_DOWNLOAD_DONE);
                throw;
            } catch (Exception e) {
                logContext.logState = C_LOG_NOLOGGING;
                logContext.mtkM.IsLogOrEraseOngoing = false;
                logContext.postEvent(GpsEvent.LOG_DOWNLOAD_DONE);
                LoggerLibUtils.debugInfo("getLogInit", e);
            }
        }


        private void getNextLogPart() {
            if (logContext.logState != C_LOG_NOLOGGING) {
                // Bytes from the next request address to the inclusive end address. Example: end
                // 0x1FFFF with next request 0x1F000 gives 0x1000.
                int remainingSize = logContext.logDownloadEndAddr - logContext.logNextReqAddr + 1;
                switch (logContext.logState) {
                    case C_LOG_ACTIVE:
                        if (logContext.logDownloadEndAddr <= logContext.logNextReadAddr) {
                            endGetLog(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                        }
                        // Read-ahead window. With step 0x800 and ahead 2, chunks at the read
                        // address, read + 0x800 and read + 0x1000 are requested, three in all.
                        // With ahead 0, only the chunk at the read address is requested.
                        if (logContext.logNextReqAddr > logContext.logNextReadAddr + logContext.logRequestStep * logContext.usedLogRequestAhead) {
                            remainingSize = 0;
                        }
                        break;
                    case C_LOG_RECOVER:
                        if (logContext.logDownloadEndAddr <= logContext.logNextReadAddr) {
                            endGetLog(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                        }
                        // Recovery sends one request at a time, capped at 2048 bytes, and only
                        // once the request address is no longer past the read address.
                        if (logContext.logNextReqAddr > logContext.logNextReadAddr) {
                            remainingSize = 0;
                        } else {
                            if (remainingSize > C_MAX_FILEBLOCK_WRITE) {
                                remainingSize = C_MAX_FILEBLOCK_WRITE;
                            }
                        }
                        break;
                    default:
                        remainingSize = 0;
                        break;
                }
                if (remainingSize > 0) {
                    // Each request is capped to logRequestStep and must not cross a 64 KiB
                    // boundary. Example: next request 0x1F800 with step 0x1000 gives remMegRead =
                    // 0x20000 - 0x1F800 = 0x800, so 0x800 bytes are requested.
                    if (remainingSize > logContext.logRequestStep) {
                        remainingSize = logContext.logRequestStep;
                    }
                    int remMegRead = (logContext.logNextReqAddr + 0x10000 & ~0xffff) - logContext.logNextReqAddr;
                    if (remainingSize > remMegRead) {
                        remainingSize = remMegRead;
                    }
                    readLog(logContext.logNextReqAddr, remainingSize);
                    logContext.logNextReqAddr += remainingSize;

                    if (logContext.logState == C_LOG_ACTIVE) {
                        // Only ACTIVE recurses, filling the read-ahead window in one call. The
                        // recursion ends when the window check or the end address gives a size of
                        // 0, or when readLog switches the state to FAILED.
                        getNextLogPart(); // start to avoid inactivity
                    }
                }
            }
        }

        /// <summary>
        /// Called by run when no command is outstanding. In ACTIVE or RECOVER, the request address
        /// is pulled back to the read address so the unanswered range is asked for again.
        /// </summary>
        private void getLogPartNoOutstandingRequests() {
            switch (logContext.logState) {
                case C_LOG_ACTIVE:
                case C_LOG_RECOVER:
                    logContext.logNextReqAddr = logContext.logNextReadAddr;
                    getNextLogPart();
                    break;
                case C_LOG_CHECK:
                    requestCheckBlock();
                    break;
                case C_LOG_START:
                    realDownloadStart();
                    break;
                case C_LOG_FAILED:
                    endGetLog(GpsEvent.LOG_DOWNLOAD_FAIL);
                    break;
                case C_LOG_DATA_NOT_SAME_WAITING_FOR_REPLY:
                    break;
            }
        }

        /// <summary>
        /// A failure already decided is kept. Otherwise later requests go out one at a time from
        /// the read address.
        /// </summary>
        private void recoverFromLogError() {
            if (logContext.logState != C_LOG_FAILED) {
                logContext.logState = C_LOG_RECOVER;
            }
        }

        public void analyzeLogPart(int startAddr, string sData) {
            try {
                int parsedDataLength = LoggerLibUtils.hexStringToBytes(sData, logContext.readDataBuffer)/2;
                switch (logContext.logState) {
                    case C_LOG_RECOVER:
                    case C_LOG_ACTIVE:
                        // Only a reply for exactly the next expected address is written. A reply
                        // for any other address is logged and moves the download into recovery,
                        // unless it has already failed.
                        if (logContext.logNextReadAddr == startAddr) {
                            logContext.logState = C_LOG_ACTIVE;
                            int offset = 0;
                            // The length is accepted if it equals the full write block, the
                            // request step, the distance to the request address, or the distance
                            // to the next 64 KiB boundary. Anything else leaves the data unwritten
                            // and switches to recovery.
                            if (parsedDataLength != C_MAX_FILEBLOCK_WRITE && parsedDataLength != logContext.logRequestStep && logContext.logNextReadAddr + parsedDataLength != logContext.logNextReqAddr &&
                                    parsedDataLength != ((logContext.logNextReadAddr + 0x10000) & 0xffff0000) - logContext.logNextReadAddr) {
                                if (LoggerLibUtils.IsDebug) {
                                    LoggerLibUtils.debugInfo(string.Format("Unexpected datalength: {0:X8}", parsedDataLength), null);
                                }
                                logContext.logState = C_LOG_RECOVER;
                            } else {
                                // Writes in pieces of at most 2048 bytes. A write error cancels
                                // the download through endGetLog and returns without posting the
                                // state-change event.
                                for (int remainingData = parsedDataLength; remainingData > 0; remainingData -= C_MAX_FILEBLOCK_WRITE) {
                                    int dataToWrite = remainingData;
                                    if (dataToWrite > C_MAX_FILEBLOCK_WRITE) {
                                        dataToWrite = C_MAX_FILEBLOCK_WRITE;
                                    }
                                    try {
                                        logContext.logStream.Write(logContext.readDataBuffer, offset, dataToWrite);
                                    } catch (Exception e) {
                                        LoggerLibUtils.debugInfo("analyzeLogPart", e);
                                        cancelGetLog();
                                        return;
                                    }
                                    offset += dataToWrite;
                                }
                                logContext.logNextReadAddr += parsedDataLength;
                                if (logContext.getFullLogBlocks) {
                                    // A chunk that starts on or crosses a 64 KiB boundary may
                                    // extend the download. Example: a 0x1000-byte chunk at 0x1F800
                                    // crosses 0x20000, which sits at buffer offset 0x800. If those
                                    // two bytes are not both 0xFF, the end becomes at least
                                    // 0x2FFFF, capped at MemSize - 1.
                                    if (((startAddr - 1 + parsedDataLength) & 0x7fff0000) >= startAddr) {
                                        int offsetMsgEnd = 0xffff & 0x10000 - (startAddr & 0xffff); // special treatment for end-of-meg message, otherwise this will not end
                                        if ((logContext.readDataBuffer[offsetMsgEnd] != 0xff) || (logContext.readDataBuffer[offsetMsgEnd + 1] != 0xff)) {
                                            int readCompleteBlockTo = (startAddr & 0x7fff0000) + 131072 - 1; // two megs
                                            if (readCompleteBlockTo > logContext.mtkM.MemSize - 1) {
                                                readCompleteBlockTo = logContext.mtkM.MemSize - 1;
                                            }
                                            if (readCompleteBlockTo > logContext.logDownloadEndAddr) {
                                                logContext.logDownloadEndAddr = readCompleteBlockTo;
                                            }
                                        }
                                    }

                                }

                            }
                            // The test is strictly greater: with end 0x1FFFF, the download ends
                            // once the read address reaches 0x20000.
                            if (logContext.logNextReadAddr > logContext.logDownloadEndAddr) {
                                endGetLog(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                            } else {
                                getNextLogPart();
                            }
                        } else {
                            LoggerLibUtils.debugInfo(string.Format("Expected: {0:X8} Got:{1:X8} ({2:X8})", logContext.logNextReadAddr, startAddr, parsedDataLength), null);
                            recoverFromLogError();
                        }
                        break;
                    case C_LOG_CHECK:
                        logContext.logState = C_LOG_NOLOGGING; // safe here, might be overruled below
                        // The check passes only for a reply at address 512 of exactly 512 bytes
                        // whose bytes equal expectedResult. A reply for another address or length
                        // puts the state back to CHECK, and run asks again.
                        if (startAddr == C_BLOCKVERIF_START && parsedDataLength == C_BLOCKVERIF_SIZE) {
                            bool match = true;
                            for (int i = parsedDataLength - 1; i >= 0; i--) {
                                if (logContext.readDataBuffer[i] != logContext.expectedResult[i]) {
                                    match = false;
                                    break;
                                }
                            }
                            if (match) {
                                try {
                                    // On a match, the stream is positioned at the resume address
                                    // chosen in realDownloadStart, so new data overwrites the file
                                    // from that row onward.
                                    logContext.logStream.Seek(logContext.logNextReadAddr, SeekOrigin.Begin);
                                } catch (Exception e) {
                                    LoggerLibUtils.debugInfo("C_LOG_CHECK", e);
                                }
                                if (LoggerLibUtils.IsDebug) {
                                    LoggerLibUtils.debugInfo(string.Format("Starting incremental download from {0:X8} to {1:X8}", logContext.logNextReadAddr, logContext.logDownloadEndAddr), null);
                                }
                                logContext.logState = C_LOG_ACTIVE;
                                getNextLogPart();
                            } else {
                                // On a mismatch, nothing more is requested until
                                // replyToOkToOverwrite answers.
                                logContext.logState = C_LOG_DATA_NOT_SAME_WAITING_FOR_REPLY;
                                if (LoggerLibUtils.IsDebug) {
                                    LoggerLibUtils.debugInfo("Different data - requesting overwrite confirmation", null);
                                }
                                logContext.postEvent(GpsEvent.DOWNLOAD_DATA_NOT_SAME_NEEDS_REPLY);
                            }
                        } else {
                            if (LoggerLibUtils.IsDebug) {
                                LoggerLibUtils.debugInfo(string.Format("Expected: {0:X8} Got:{1:X8} ({2:X8})", C_BLOCKVERIF_START, startAddr, parsedDataLength), null);
                            }
                            logContext.logState = C_LOG_CHECK;
                        }
                        break;
                }

                // Clears the model's busy flag when this reply left the handler idle.
                if (logContext.logState == C_LOG_NOLOGGING) {
                    logContext.mtkM.IsLogOrEraseOngoing = false;
                }
                logContext.postEvent(GpsEvent.DOWNLOAD_STATE_CHANGE);
            } catch (Exception e) {
                LoggerLibUtils.debugInfo("Issue analyzing log data", e);
            }
        }

        /// <summary>
        /// Does nothing unless a mismatch is waiting for a reply. Overwrite truncates the stream
        /// and restarts in ACTIVE from address 0, leaving logNextReqAddr unchanged. Refusal ends
        /// the download with LOG_DOWNLOAD_NO_OVERWRITE.
        /// </summary>
        public void replyToOkToOverwrite(bool overwrite) {
            if (logContext.logState == C_LOG_DATA_NOT_SAME_WAITING_FOR_REPLY) {
                if (overwrite) {
                    logContext.logStream.Seek(0, SeekOrigin.Begin);
                    logContext.logStream.SetLength(0);
                    logContext.logNextReadAddr = 0;
                    logContext.logState = C_LOG_ACTIVE;
                } else {
                    endGetLog(GpsEvent.LOG_DOWNLOAD_NO_OVERWRITE);
                }
            }
        }


        /// <summary>
        /// Reads the 512 bytes at device address 512 that analyzeLogPart compares in the CHECK
        /// state. Repeated calls count as retries in readLog.
        /// </summary>
        private void requestCheckBlock() {
            readLog(C_BLOCKVERIF_START, C_BLOCKVERIF_SIZE);
        }


		/// <summary>
		/// Only a writable stream is closed and released; a stream that cannot be written stays
		/// open and referenced.
		/// </summary>
		private void closeLog() {
            try {
			    if(logContext.logStream != null && logContext.logStream.CanWrite) {
                    logContext.logStream.Close();
                    logContext.logStream = null;
			    }
            } catch (Exception e) {
                LoggerLibUtils.debugInfo("CloseLog", e);
            }
		}
		
		/// <summary>
		/// Shared ending for success, failure, cancel and refused overwrite. It sets the state to
		/// idle, clears the busy flag, closes the stream, restarts logging if it was on before,
		/// then posts the result event followed by LOG_DOWNLOAD_DONE.
		/// </summary>
		private void endGetLog(GpsEvent eventSuccessOrFail) {
			logContext.logState = C_LOG_NOLOGGING;
            logContext.mtkM.IsLogOrEraseOngoing = false;
            closeLog();
			if(logContext.loggingIsActiveBeforeDownload) {
                    logContext.dc.execute(new MTKActionCommand(ActionCommandType.STARTLOG));
                    logContext.dc.execute(new MTKRequestDataCommand(MTKProperty.DATA_LOG_STATUS));
			}
            logContext.postEvent(eventSuccessOrFail);
            logContext.postEvent(GpsEvent.LOG_DOWNLOAD_DONE);
        }


		/// <summary>
		/// Integer percent of bytes received between the start and end addresses. Example: start 0,
		/// end 0x1FFFF and read address 0x10000 give 100 * 0x10000 / 0x1FFFF = 50. Returns 0 when
		/// the range is empty.
		/// </summary>
		public int LogDownloadProgressPercent {
            get {
                int range = logContext.logDownloadEndAddr - logContext.logDownloadStartAddr;
                int pos = 0;
                if(range != 0)
                    pos = (100 * (logContext.logNextReadAddr - logContext.logDownloadStartAddr))/range;
                return pos;
            }
		}

	    /// <summary>
	    /// Goes through endGetLog even when no download is running, so the cancel and done events
	    /// are posted in that case too.
	    /// </summary>
	    public void cancelGetLog() {
            endGetLog(GpsEvent.LOG_DOWNLOAD_CANCELED);
        }



		/// <summary>
		/// With no command outstanding, run resumes or advances the state machine. Otherwise only
		/// the ACTIVE state tops up the read-ahead window.
		/// </summary>
		public void run() {
			lock(lockObject) {
                if (logContext.dc.cmdQueue.OutstandingCount == 0 && logContext.logState != C_LOG_NOLOGGING) {
                    getLogPartNoOutstandingRequests();
                } else if (logContext.logState == C_LOG_ACTIVE) {
                    getNextLogPart();
                }
            }
		}

        /// <summary>
        /// A disconnect in any state other than idle is treated as a failed download.
        /// </summary>
        protected void notifyDisconnected() {
            if (logContext.logState != C_LOG_NOLOGGING) {
                endGetLog(GpsEvent.LOG_DOWNLOAD_FAIL);
            }
        }
		
		private void readLog(int startAddr, int size) {
		    // A request at the tracked address counts as a retry. Any other address resets the
		    // count and is tracked, and since tracking starts at 0, a first request at 0 already
		    // counts once. At three retries nothing is sent and the state
		    // becomes C_LOG_FAILED, which run() turns into LOG_DOWNLOAD_FAIL.
		    if (startAddr == logContext.previousRecoveryAddress) {
		        logContext.recoveryTriesCount++;
		    } else {
                logContext.previousRecoveryAddress = startAddr;
		        logContext.recoveryTriesCount = 0;
		    }
		    if (logContext.recoveryTriesCount >= 3) {
		        logContext.logState = C_LOG_FAILED;
		        return;
		    }
		    logContext.dc.execute(new MTKReadLogCommand(startAddr, size, false));
		}


        /// <summary>
        /// Mutable state shared by all the handler's methods. The constructor sets logState to
        /// NOLOGGING.
        /// </summary>
        private class MTKLogDownloadContext {
            public const string PARAM_LOG_REQUEST_AHEAD = "mtk-log-request-ahead";

            public DeviceContext dc;
            public int logDownloadEndAddr;
            public int logNextReadAddr;
            public Stream logStream;

            public int startAddr;
            public int endAddr;
            public int logNextReqAddr;
            public int logRequestStep;
            public int previousRecoveryAddress;
            public int recoveryTriesCount;
            public bool disableLogging;
            public bool loggingIsActiveBeforeDownload;
            public int logDownloadStartAddr;
            public byte[] expectedResult;
            public bool forcedErase;
            /// <summary>
            /// Casts on every access, so the context's device model must be an MTKModel.
            /// </summary>
            public MTKModel mtkM {
                get { return (MTKModel) dc.deviceModel; }
            }
            public MTKController mtkC {
                get { return (MTKController) dc.deviceController; }
            }

            public bool isSmart = true;
            public bool getFullLogBlocks = true;
            public int usedLogRequestAhead;
            public byte[] readDataBuffer = new byte[C_MAX_FILEBLOCK_WRITE];

            public MTKLogDownloadContext() {
                logState = C_LOG_NOLOGGING;
            }

            public int logState { get; set; }

            public bool IsLogDownloadOngoing {
                get { return logState != C_LOG_NOLOGGING; }
            }

            
            /// <summary>
            /// Reads the request-ahead count from the device context property on each access. An
            /// unset property gives 0, and a value not boxed as int makes the unboxing cast throw.
            /// </summary>
            public int logRequestAhead {
                get {
                    object value;
                    dc.GetProperty(PARAM_LOG_REQUEST_AHEAD, out value);
                    int ahead = 0;
                    if (value != null) {
                        ahead = (int) value;
                    }
                    return ahead;
                }
            }
            
            
            /// <summary>
            /// Each event is raised through the device context with only its type set.
            /// </summary>
            public void postEvent(GpsEvent evtType) {
                LoggerEventArgs eventArgs = new LoggerEventArgs {
                    type = evtType
                };

                dc.OnLoggerEvent(eventArgs);
            }

        }

    }
}
