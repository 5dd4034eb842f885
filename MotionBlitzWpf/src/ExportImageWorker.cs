/*
 * Exports a range of recorded frames to files through an export plugin. Frames come from an
 * internal recording, an external file or an SD card import, all held by the parent window. Export
 * uses a blockwise path when the source is internal and the recording module supports block
 * transfer, and a frame-by-frame path otherwise. Both paths build the plugin's ExportInformation
 * through getExportInformation (which adds per-sequence trigger data from
 * getExportSequenceInformation), initialise the plugin and feed it images through
 * addImageToExporter; once the plugin is initialised, their finally blocks write an export.exp
 * info file and close the plugin. Every step reads the same flat list of inclusive start/end frame
 * pairs, and an abort flag, set from the status panel or from abort, is checked by the loops and
 * by addImageToExporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IniHelper;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Holds the settings for one export job, captured in the constructor. Export runs the job
    /// once, or repeatedly while the DownloadTest property is true, and tears down the status panel
    /// at the end.
    /// </summary>
    public class ExportImageWorker
    {
        #region enums
        /// <summary>
        /// DEFAULT is the frame-by-frame path and BLOCK is the module block-transfer path; abort
        /// only treats BLOCK specially.
        /// </summary>
        private enum EXPORT_MODE { DEFAULT, BLOCK };
        #endregion //enums

        #region members
        /// <summary>
        /// Owner of the record info, the SD importer, the external image list, the playback windows
        /// and the recording module; every frame read and every display update goes through it.
        /// </summary>
        private MainWindow _parent;
        /// <summary>
        /// Created in the constructor and set to null by closeStatusPanel, which is why progress
        /// calls check it for null first.
        /// </summary>
        private SaveStatusPanel _statusPanel;
        /// <summary>
        /// Target directory: export.exp is written here, and after an abort that asks for deletion
        /// the directory is passed to requestToDeleteDirectory.
        /// </summary>
        private string _exportDirectory = String.Empty;
        /// <summary>
        /// Used as the prefix of per-frame file names, and combined with the date strings into the
        /// plugin's exportName.
        /// </summary>
        private string _exportName = String.Empty;
        private string _exportDate = String.Empty;
        private string _exportComment = String.Empty;
        /// <summary>
        /// Set by Export before running; abort reads it to decide whether a pending module block
        /// request must be cancelled as well.
        /// </summary>
        private EXPORT_MODE _usedExportMode;
        private PluginInterface.IExportPlugin _exportPlugin;
        /// <summary>
        /// When active, the image region offsets are rebased onto the crop origin by
        /// computeImageBLITZRegion.
        /// </summary>
        private CROP_PARAMETERS _exportCropParams;
        /// <summary>
        /// Selects the data source (INTERNALFILE, EXTERNALFILE or SDCARD); almost every method
        /// branches on it.
        /// </summary>
        private PluginInterface.OpenFilesMode _exportSourceFileMode;
        /// <summary>
        /// Like an abort or an autosave, a sync record makes the plugin be closed with false even
        /// after a complete export.
        /// </summary>
        private Boolean _syncRecord;
        private Boolean _isAutosaveExport;
        /// <summary>
        /// Set by abort and reset at the start of Export; the export loops return early and
        /// addImageToExporter stops forwarding images while it is set.
        /// </summary>
        private Boolean _isExportAborted;
        /// <summary>
        /// Taken from the first abort call; Export reads it after an aborted run to decide whether
        /// to request deletion of the export directory.
        /// </summary>
        private Boolean _requestToDeleteFiles;
        /// <summary>
        /// Flat list read as pairs [start0, end0, start1, end1, ...] of inclusive absolute frame
        /// numbers; for example [10, 20, 50, 60] means 11 + 11 = 22 frames. Each loop indexes k + 1
        /// for every even k.
        /// </summary>
        private List<Int64> _exportList;
        /// <summary>
        /// Index of the record and camera; it selects entries in _recInfo, _playbackWnd and
        /// _externalImageInfoList, and is passed to the module calls.
        /// </summary>
        private int _exportID;
        #endregion //members

        #region public methods
        //////////////////////////////////////////////////////////////////////////
        // ImageExportWorker                                                    //
        //////////////////////////////////////////////////////////////////////////
        public ExportImageWorker(MainWindow parent, PluginInterface.IExportPlugin expPlugin, int expID, List<Int64> expList, String expDirectory, String expName, String expDate, String expComment, PluginInterface.OpenFilesMode fileMode, CROP_PARAMETERS cropParams, Boolean isAutosave, Boolean syncRecord)
        {
            this._parent = parent;

            this._exportDirectory = expDirectory;
            this._exportName = expName;
            this._exportDate = expDate;

            this._exportSourceFileMode = fileMode;
            this._exportPlugin = expPlugin;
            this._exportCropParams = cropParams;

            this._isExportAborted = false;
            this._isAutosaveExport = isAutosave;
            this._exportComment = expComment;

            this._requestToDeleteFiles = false;

            this._exportList = expList;
            this._exportID = expID;

            this._syncRecord = syncRecord;

            createStatusPanel();
        }

        /// <summary>
        /// Appends one SequenceInfo per exported piece (frame count, trigger position relative to
        /// the piece's first frame, trigger timestamp and tick count) and sets numberOfSequences to
        /// the count. Returns -1 on a null list or on any exception, and 0 otherwise. For
        /// EXTERNALFILE it adds nothing and returns 0.
        /// </summary>
        private Int32 getExportSequenceInformation(Int32 exportID, List<Int64> exportList, ref PluginInterface.ExportInformation exportInformation)
        {
            try
            {
                if (exportList == null)
                {
                    return -1;
                }

                // startAndEndFrameInSequence stores two entries per recorded sequence, its
                // inclusive start and end absolute frame, so sequence n sits at indices 2n and
                // 2n+1.
                if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                {
                    Int32 numOfSeqsInRecord = this._parent._recInfo[exportID].numberOfSequences;
                    exportInformation.numberOfSequences = numOfSeqsInRecord;
                    Int64 currentNumberOfFramesInSequence = 0;
                    Int64 currentTriggerPositionInSequence = 0;

                    // With a single recorded sequence, each range in the list becomes one entry as
                    // it is, with no boundary splitting.
                    if (numOfSeqsInRecord == 1)
                    {
                        Int32 sequencesToExport = 0;
                        for (Int32 k = 0; k < exportList.Count; k += 2)
                        {
                            currentNumberOfFramesInSequence = (exportList[k + 1] - exportList[k]) + 1;
                            // (triggerOnFrame - 1) - start + 1 reduces to triggerOnFrame - start;
                            // for example, trigger 500 and range [400, 600] give 100. The result
                            // is negative when the trigger lies before the range.
                            currentTriggerPositionInSequence = (this._parent._recInfo[exportID].triggerOnFrame - 1) - exportList[k] + 1;
                            exportInformation.sequenceInfo.Add(new PluginInterface.SequenceInfo(currentNumberOfFramesInSequence, currentTriggerPositionInSequence, this._parent._recInfo[exportID].timeStampTrigger, this._parent._recInfo[exportID].triggerTickCount));
                            sequencesToExport++;
                        }
                        exportInformation.numberOfSequences = sequencesToExport;
                    }
                    else
                    {
                        Int64 startFrameOfSeq = 0;
                        Int32 startSequenceNr = 0;

                        Int64 endFrameOfSeq = 0;
                        Int32 endSequenceNr = 0;

                        Int32 i = 0;

                        // updatedFileList receives the ranges split at sequence boundaries as
                        // start/end pairs, and updatedSequenceList receives the matching sequence
                        // number, so pair j/2 belongs to sequence updatedSequenceList[j/2].
                        List<Int64> updatedFileList = new List<Int64>();
                        List<Int32> updatedSequenceList = new List<Int32>();

                        for (Int32 j = 0; j < exportList.Count; j += 2)
                        {
                            i = 0;
                            // Linear search for the sequence containing the range start. i steps
                            // by two through the start/end pairs, so i / 2 is the sequence number.
                            // If no sequence matches, startSequenceNr keeps its value from the
                            // previous range (0 on the first one).
                            for (Int32 seqOffset = 0; seqOffset < numOfSeqsInRecord; seqOffset++)
                            {
                                startFrameOfSeq = this._parent._recInfo[exportID].startAndEndFrameInSequence[i];
                                endFrameOfSeq = this._parent._recInfo[exportID].startAndEndFrameInSequence[i + 1];

                                if (exportList[j] >= startFrameOfSeq && exportList[j] <= endFrameOfSeq)
                                {
                                    startSequenceNr = i / 2;
                                    break;
                                }
                                i += 2;
                            }

                            i = 0;
                            // The same search for the sequence containing the range end frame.
                            for (Int32 seqOffset = 0; seqOffset < numOfSeqsInRecord; seqOffset++)
                            {
                                startFrameOfSeq = this._parent._recInfo[exportID].startAndEndFrameInSequence[i];
                                endFrameOfSeq = this._parent._recInfo[exportID].startAndEndFrameInSequence[i + 1];

                                if (exportList[j + 1] >= startFrameOfSeq && exportList[j + 1] <= endFrameOfSeq)
                                {
                                    endSequenceNr = i / 2;
                                    break;
                                }
                                i += 2;
                            }

                            // The range lies inside one sequence and is kept whole. Here i / 2 is
                            // where the end search stopped, which equals startSequenceNr when the
                            // end frame was found.
                            if (startSequenceNr == endSequenceNr)
                            {
                                updatedFileList.Add(exportList[j]);
                                updatedFileList.Add(exportList[j + 1]);
                                updatedSequenceList.Add(i / 2);
                            }
                            else
                            {
                                // A range that crosses sequences is split: the first piece runs
                                // from the range start to the end of its sequence, the middle
                                // sequences are taken whole, and the last piece runs from the
                                // start of the end sequence to the range end. For example,
                                // sequences [0,99], [100,199], [200,299] and range [50,250] give
                                // [50,99] in sequence 0, [100,199] in sequence 1 and [200,250] in
                                // sequence 2.
                                updatedFileList.Add(exportList[j]);
                                updatedFileList.Add(this._parent._recInfo[exportID].startAndEndFrameInSequence[(startSequenceNr * 2) + 1]);
                                updatedSequenceList.Add(startSequenceNr);

                                for (Int32 k = startSequenceNr + 1; k <= endSequenceNr; k++)
                                {
                                    if (k == endSequenceNr)
                                    {
                                        updatedFileList.Add(this._parent._recInfo[exportID].startAndEndFrameInSequence[k * 2]);
                                        updatedFileList.Add(exportList[j + 1]);
                                        updatedSequenceList.Add(endSequenceNr);
                                        break;
                                    }
                                    updatedFileList.Add(this._parent._recInfo[exportID].startAndEndFrameInSequence[k * 2]);
                                    updatedFileList.Add(this._parent._recInfo[exportID].startAndEndFrameInSequence[k * 2 + 1]);
                                    updatedSequenceList.Add(k);
                                }
                            }
                        }

                        // Second pass: turns every split piece into a SequenceInfo, using the
                        // trigger data of the sequence it belongs to.
                        for (Int32 j = 0; j < updatedFileList.Count; j += 2)
                        {
                            Int32 sequenceNr = updatedSequenceList[j / 2];
                            startFrameOfSeq = updatedFileList[j];
                            endFrameOfSeq = updatedFileList[j + 1];
                            currentNumberOfFramesInSequence = endFrameOfSeq - startFrameOfSeq + 1;
                            // The sequence's own trigger frame minus how far into the sequence the
                            // piece starts. For example, with the trigger at 60 in a sequence
                            // starting at 0 and a piece starting at 50, this gives 10.
                            currentTriggerPositionInSequence = this._parent._recInfo[exportID].sequenceInfo[sequenceNr].triggerOnFrameInSequence - (startFrameOfSeq - this._parent._recInfo[exportID].startAndEndFrameInSequence[sequenceNr * 2]);

                            exportInformation.sequenceInfo.Add(new PluginInterface.SequenceInfo(currentNumberOfFramesInSequence, currentTriggerPositionInSequence, this._parent._recInfo[exportID].sequenceInfo[sequenceNr].triggerTimeStampInSequence, this._parent._recInfo[exportID].sequenceInfo[sequenceNr].triggerTickCountInSequence));
                        }

                        // Overwrites the record's sequence count set earlier with the number of
                        // pieces actually produced.
                        exportInformation.numberOfSequences = exportInformation.sequenceInfo.Count<PluginInterface.SequenceInfo>();
                    }
                }
                else if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.SDCARD)
                {
                    // SD card source: the same search and split logic as the multi-sequence
                    // branch, but reading _sdImporter's arrays, and with no single-sequence
                    // shortcut.
                    Int32 numOfSeqsInRecord = this._parent._sdImporter.numberOfSequences;
                    exportInformation.numberOfSequences = numOfSeqsInRecord;
                    Int64 currentNumberOfFramesInSequence = 0;
                    Int64 currentTriggerPositionInSequence = 0;

                    Int64 startFrameOfSeq = 0;
                    Int32 startSequenceNr = 0;

                    Int64 endFrameOfSeq = 0;
                    Int32 endSequenceNr = 0;

                    Int32 i = 0;

                    List<Int64> updatedFileList = new List<Int64>();
                    List<Int32> updatedSequenceList = new List<Int32>();

                    for (Int32 j = 0; j < exportList.Count; j += 2)
                    {
                        i = 0;
                        for (Int32 seqOffset = 0; seqOffset < numOfSeqsInRecord; seqOffset++)
                        {
                            startFrameOfSeq = this._parent._sdImporter.startAndEndFrameInSequence[i];
                            endFrameOfSeq = this._parent._sdImporter.startAndEndFrameInSequence[i + 1];

                            if (exportList[j] >= startFrameOfSeq && exportList[j] <= endFrameOfSeq)
                            {
                                startSequenceNr = i / 2;
                                break;
                            }
                            i += 2;
                        }

                        i = 0;
                        for (Int32 seqOffset = 0; seqOffset < numOfSeqsInRecord; seqOffset++)
                        {
                            startFrameOfSeq = this._parent._sdImporter.startAndEndFrameInSequence[i];
                            endFrameOfSeq = this._parent._sdImporter.startAndEndFrameInSequence[i + 1];

                            if (exportList[j + 1] >= startFrameOfSeq && exportList[j + 1] <= endFrameOfSeq)
                            {
                                endSequenceNr = i / 2;
                                break;
                            }
                            i += 2;
                        }

                        if (startSequenceNr == endSequenceNr)
                        {
                            updatedFileList.Add(exportList[j]);
                            updatedFileList.Add(exportList[j + 1]);
                            updatedSequenceList.Add(i / 2);
                        }
                        else
                        {
                            updatedFileList.Add(exportList[j]);
                            updatedFileList.Add(this._parent._sdImporter.startAndEndFrameInSequence[(startSequenceNr * 2) + 1]);
                            updatedSequenceList.Add(startSequenceNr);

                            for (Int32 k = startSequenceNr + 1; k <= endSequenceNr; k++)
                            {
                                if (k == endSequenceNr)
                                {
                                    updatedFileList.Add(this._parent._sdImporter.startAndEndFrameInSequence[k * 2]);
                                    updatedFileList.Add(exportList[j + 1]);
                                    updatedSequenceList.Add(endSequenceNr);
                                    break;
                                }
                                updatedFileList.Add(this._parent._sdImporter.startAndEndFrameInSequence[k * 2]);
                                updatedFileList.Add(this._parent._sdImporter.startAndEndFrameInSequence[k * 2 + 1]);
                                updatedSequenceList.Add(k);
                            }
                        }
                    }

                    for (Int32 j = 0; j < updatedFileList.Count; j += 2)
                    {
                        Int32 sequenceNr = updatedSequenceList[j / 2];
                        startFrameOfSeq = updatedFileList[j];
                        endFrameOfSeq = updatedFileList[j + 1];
                        currentNumberOfFramesInSequence = endFrameOfSeq - startFrameOfSeq + 1;
                        // Same relative trigger position as for internal records, based on the
                        // importer's per-sequence trigger frame.
                        currentTriggerPositionInSequence = this._parent._sdImporter.triggerOnFrameInSequence[sequenceNr] - (startFrameOfSeq - this._parent._sdImporter.startAndEndFrameInSequence[sequenceNr * 2]);

                        // No tick count is available from the SD importer, so 0 is passed.
                        exportInformation.sequenceInfo.Add(new PluginInterface.SequenceInfo(currentNumberOfFramesInSequence, currentTriggerPositionInSequence, this._parent._sdImporter.triggerTimeStampInSequence[sequenceNr], 0));
                    }
                    exportInformation.numberOfSequences = exportInformation.sequenceInfo.Count<PluginInterface.SequenceInfo>();
                }
                return 0;
            }
            catch (Exception)
            {
                // Any exception, such as an index beyond the list or the sequence arrays, turns
                // into -1, which getExportInformation passes on as a failure.
                return -1;
            }
        }

        /// <summary>
        /// Exports from the recording module in blocks, using two alternating transfer slots: the
        /// request for the next block goes out before the current block is written, so fetching and
        /// writing overlap. Returns 0 when complete or aborted, -1 on an init or transfer failure,
        /// and -2 when the plugin rejects an image; errorMsg is set for init and save failures.
        /// </summary>
        private Int32 DoBlockwiseImageExport(Int32 exportID, ref String errorMsg)
        {
            errorMsg = "";

            Int64 exportedFrames = 0;

            // Starting values only; they are passed by ref to getRawImageSource below, which can
            // replace them.
            Int32 imageWidth = 1280;
            Int32 imageHeight = 1024;
            Int32 numberOfChannels = 8;
            Int32 pixelBytes = 8;
            Int32 imageSize = 0;

            IntPtr buffer = IntPtr.Zero;
            IntPtr ptr = IntPtr.Zero;
            IntPtr displayBuffer = IntPtr.Zero;

            PluginInterface.ImageFormats imageFormat = new PluginInterface.ImageFormats();
            Boolean isContainer = false;

            Int32 anatomyOffset = 0;
            Int32 maxFramesInBuffer = 0;
            Int32 imageOffset = 0;

            // The total is the sum of the inclusive range lengths, for example [10,20,50,60] gives
            // 11 + 11 = 22. This total ends the transfer loop and decides how the plugin is
            // closed.
            List<Int64> exportList = _exportList;
            Int64 allFramesToBeExported = 0;
            for (Int32 i = 0; i < exportList.Count<Int64>(); i += 2)
            {
                allFramesToBeExported += exportList[i + 1] - exportList[i] + 1;
            }

            if (this._statusPanel != null)
            {
                _statusPanel.startExport((Int64)1, allFramesToBeExported, this._exportDirectory);
            }

            PluginInterface.ExportInformation exportInformation = new PluginInterface.ExportInformation();

            // These failures return before the try block, so the plugin is not closed and no info
            // file is written for them.
            if (getExportInformation(exportID, exportList, ref exportInformation) != 0)
            {
                errorMsg = this._parent.EXPORT_INIT_FAILED;
                return -1;
            }

            // The plugin receives the complete metadata, including sequences and markers, before
            // any image is added.
            if (this._exportPlugin.init(exportInformation) != 0)
            {
                errorMsg = this._parent.EXPORT_PLUGIN_INIT_FAILED;
                return -1;
            }

            // Whole blocks go to the plugin in one call only when it reports being both a
            // container and RAW; otherwise frames are written one by one.
            if ((this._exportPlugin.isContainerFormat()) && (this._exportPlugin.isRAWFormat()))
            {
                isContainer = true;
            }

            // Gets the frame width and height; their product is the per-frame step used to walk
            // through a received block.
            this._parent._playbackWnd[exportID].getRawImageSource(ref buffer, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref imageOffset);
            imageSize = imageWidth * imageHeight;
            // Queried again only to obtain maxFramesInBuffer, the block-size limit for every
            // request; Export has already checked the return value.
            this._parent._recModule.isBlockTransferSupportedByModule(exportID, ref maxFramesInBuffer, ref anatomyOffset);
            // Paired with stopBlockTransferModeInModule in the finally block, which runs on every
            // later exit.
            this._parent._recModule.startBlockTransferModeInModule(exportID);

            Int64 numberOfFramesReceived = 0;
            Int64 transferedFrames = 0;
            Int64 currentFrameNumberInQueue = 0;
            Int32 currentSequence = 0;
            Double blockDrops = 0;
            String addInformation = "";
            Int32 transferNr = 0;
            Int32 transferNrCheck = 0;
            Int32 blockSequenceNr = 0;
            Int32 errorCode = 0;

            try
            {
                Int32 listCounter = 0;
                Boolean editListCounterChanged = false;
                Int64 blockStartFrame = 0;
                // Absolute frame number at which the next block request starts.
                currentFrameNumberInQueue = exportList[listCounter];

                // The first request fills slot 0 before the loop begins. Any non-zero result ends
                // the export: a negative one returns -1, a positive one returns 0.
                errorCode = requestFramesForTransfer(transferNr, exportID, ref exportList, ref currentSequence, ref listCounter, ref editListCounterChanged, maxFramesInBuffer, currentFrameNumberInQueue);
                if (errorCode != 0)
                {
                    if (errorCode < 0)
                    {
                        return -1;
                    }
                    return 0;
                }

                // Each pass collects one block, requests the next one into the other slot, and
                // then writes the collected block.
                do
                {
                    if (this._isExportAborted)
                    {
                        return 0;
                    }

                    // Collects the block requested for slot transferNr. A zero pointer ends the
                    // export: -1 if the module's errorCode is negative, 0 otherwise.
                    buffer = this._parent._recModule.getRecordedFrameBlockResultFromModule(exportID, transferNr, ref numberOfFramesReceived, ref errorCode);
                    if (buffer == IntPtr.Zero)
                    {
                        if (errorCode < 0)
                        {
                            return -1;
                        }
                        return 0;
                    }

                    // Keeps the first frame number of the received block for file names and
                    // display, before the queue position moves on.
                    blockStartFrame = currentFrameNumberInQueue;

                    // If the request for this block reached the end of its range, the next block
                    // starts at the next range start; otherwise it follows straight after the
                    // frames received. For example, with range [10,20], next range [50,60] and
                    // 8-frame blocks, the blocks are 10..17, then 18..20, then 50 onwards.
                    if (editListCounterChanged)
                    {
                        if (listCounter < exportList.Count)
                        {
                            currentFrameNumberInQueue = exportList[listCounter];
                        }
                    }
                    else
                    {
                        currentFrameNumberInQueue += numberOfFramesReceived;
                    }

                    // Keeps the slot and sequence number of the block about to be written, because
                    // the next request flips transferNr and overwrites currentSequence.
                    transferNrCheck = transferNr;
                    blockSequenceNr = currentSequence;
                    // Alternates between slots 0 and 1.
                    transferNr++;
                    if (transferNr > 1)
                    {
                        transferNr = 0;
                    }

                    // Checked again so that no new request is issued after an abort arrives during
                    // the wait for a block.
                    if (this._isExportAborted)
                    {
                        return 0;
                    }

                    // The next block is requested before the current one is written; this ordering
                    // gives the overlap between the two slots.
                    errorCode = requestFramesForTransfer(transferNr, exportID, ref exportList, ref currentSequence, ref listCounter, ref editListCounterChanged, maxFramesInBuffer, currentFrameNumberInQueue);
                    if (errorCode != 0)
                    {
                        if (errorCode < 0)
                        {
                            return -1;
                        }
                        return 0;
                    }

                    if (isContainer)
                    {
                        // In container mode, block info is read and the display is updated only
                        // for the first frame of the block, with transferedFrames as the frame
                        // number.
                        this._parent._recModule.getRecordedFrameBlockInfoFromModule(exportID, transferNrCheck, 0, ref blockDrops, ref addInformation);
                        this._parent.updateRecordDisplay(exportID, buffer, transferedFrames, blockSequenceNr, blockDrops, addInformation);

                        String fileName = "";
                        // Data size is sizeX * sizeY per frame times the frames in this block; the
                        // plugin receives the raw block buffer directly.
                        Int32 result = addImageToExporter(buffer, exportInformation.sizeX * exportInformation.sizeY * (Int32)numberOfFramesReceived, ref fileName);

                        if (result != 0)
                        {
                            errorMsg = this._parent.CANT_SAVE_FILE_TO_DISC + " " + transferedFrames.ToString();
                            return -2;
                        }

                        exportedFrames += numberOfFramesReceived;
                        transferedFrames += numberOfFramesReceived;

                        this._statusPanel.setCurrentValue(transferedFrames);
                    }
                    else
                    {
                        // Per-frame path: each frame of the block is displayed, read back from the
                        // playback window and written as its own file.
                        for (Int64 i = 0; i < numberOfFramesReceived; i++)
                        {
                            // File name is the export name, the absolute frame number padded to
                            // ten digits, a dot and the plugin type; for example "run", frame 42
                            // and "tif" give "run0000000042.tif". It is passed by ref to the
                            // plugin.
                            String fileName = String.Format(this._exportName + "{0:0000000000}", (blockStartFrame + i)) + "." + this._exportPlugin.getPluginType();
                            // Frames lie width * height bytes apart in the block (IntPtr.Add
                            // counts bytes), so frame i starts at buffer + i * imageSize.
                            ptr = IntPtr.Add(buffer, (Int32)i * imageSize);

                            this._parent._recModule.getRecordedFrameBlockInfoFromModule(exportID, transferNrCheck, (Int32)i, ref blockDrops, ref addInformation);
                            this._parent.updateRecordDisplay(exportID, ptr, (blockStartFrame + i), blockSequenceNr, blockDrops, addInformation);

                            // The image written is what the playback window produces after the
                            // update: its raw source for RAW plugins, and the displayed image
                            // otherwise.
                            if (_exportPlugin.isRAWFormat())
                            {
                                this._parent._playbackWnd[exportID].getRawImageSource(ref displayBuffer, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref imageOffset);
                            }
                            else
                            {
                                this._parent._playbackWnd[exportID].getDisplayedImage(ref displayBuffer, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref imageOffset, this._parent._saveExceptions);
                            }

                            // Size is one frame, sizeX * sizeY, taken from the export information
                            // rather than from the window's current values.
                            Int32 result = addImageToExporter(displayBuffer, exportInformation.sizeX * exportInformation.sizeY, ref fileName);

                            if (result != 0)
                            {
                                errorMsg = this._parent.CANT_SAVE_FILE_TO_DISC + " " + (blockStartFrame + i).ToString();
                                return -2;
                            }

                            exportedFrames++;
                            transferedFrames++;

                            if (this._statusPanel != null)
                            {
                                this._statusPanel.setCurrentValue(transferedFrames);
                            }

                            ptr = IntPtr.Zero;
                        }
                    }
                }
                while (transferedFrames != allFramesToBeExported);

                // Reached only when the transferred count matches the planned total exactly.
                exportedFrames = transferedFrames;

                return 0;
            }
            finally
            {
                // The finally block runs on every exit after plugin init, including abort and
                // error returns.
                if (this._statusPanel != null)
                {
                    this._statusPanel.stopExport();
                }

                // Block transfer mode ends before the info file is written and the plugin is
                // closed.
                this._parent._recModule.stopBlockTransferModeInModule(exportID);

                // Writes the frames actually exported, which is less than the total after an abort
                // or a failure.
                this.createExportInfoFile(exportList, exportInformation, exportedFrames);

                // close(true) only for a complete export that was neither aborted, an autosave nor
                // a sync record; every other case closes with false.
                if (transferedFrames == allFramesToBeExported)
                {
                    if ((!this._isExportAborted) && (!this._isAutosaveExport) && !_syncRecord)
                    {
                        this._exportPlugin.close(true);
                    }
                    else
                    {
                        this._exportPlugin.close(false);
                    }
                }
                else
                {
                    this._exportPlugin.close(false);
                }
            }
        }

        /// <summary>
        /// Requests one block from the module into slot buffer for camera, starting at absolute
        /// frame startFrame. The block is clipped to maxFramesInBlock, to the end of the sequence
        /// containing startFrame, and to the end of the current range, and editListCounter moves to
        /// the next pair when the block reaches the range end. Returns the module's result, or 0
        /// without requesting anything when the block size is 0 or the list is used up.
        /// </summary>
        private Int32 requestFramesForTransfer(Int32 buffer, Int32 camera, ref List<Int64> exportList, ref Int32 currentSequence, ref Int32 editListCounter, ref Boolean editListCounterChanged, Int64 maxFramesInBlock, Int64 startFrame)
        {
            // The flag reports only on this request, so it is cleared first; the caller uses it to
            // decide where the following block starts.
            editListCounterChanged = false;
            Int64 startFrameInSequence = 0;
            Int64 count = maxFramesInBlock;

            if (count == 0)
            {
                return 0;
            }

            // editListCounter indexes the start of the current pair; past the end there is nothing
            // left to request.
            if (editListCounter >= exportList.Count)
            {
                return 0;
            }

            // Found by a linear search over _recInfo's sequences. The module takes a sequence
            // number plus an offset inside that sequence, not an absolute frame.
            currentSequence = 0;
            if (this._parent._recInfo[camera].numberOfSequences > 1)
            {
                for (Int32 i = 0; i < this._parent._recInfo[camera].numberOfSequences; i++)
                {
                    Int64 startFramesOfSequence = this._parent._recInfo[camera].startAndEndFrameInSequence[i * 2];
                    Int64 endFramesOfSequence = this._parent._recInfo[camera].startAndEndFrameInSequence[i * 2 + 1];

                    if (startFrame >= startFramesOfSequence && startFrame <= endFramesOfSequence)
                    {
                        currentSequence = i;
                        startFrameInSequence = startFrame - startFramesOfSequence;
                        // Clips the block at the sequence end. For example, sequence [0,99],
                        // startFrame 90 and count 32: 122 > 99, so count = 99 - 0 - 90 + 1 = 10.
                        if ((startFrameInSequence + count) > (endFramesOfSequence - startFramesOfSequence))
                        {
                            count = endFramesOfSequence - startFramesOfSequence - startFrameInSequence + 1;
                        }
                        break;
                    }
                }
            }
            else
            {
                // With one sequence, the absolute frame number serves as the offset and sequence 0
                // is requested.
                startFrameInSequence = startFrame;
            }

            // Clips the block at the range end and moves to the next pair. For example, range
            // [10,20], startFrame 18 and count 8: 25 > 20, so count = 21 - 18 = 3, the counter
            // advances by 2 and the flag is set. A block ending exactly on the range end also
            // advances the counter and sets the flag, without clipping.
            if ((startFrame + (count - 1)) > exportList[editListCounter + 1])
            {
                count = (exportList[editListCounter + 1] + 1) - startFrame;
                editListCounter = editListCounter + 2;
                editListCounterChanged = true;
            }
            else if ((startFrame + (count - 1)) == exportList[editListCounter + 1])
            {
                editListCounter = editListCounter + 2;
                editListCounterChanged = true;
            }

            return (this._parent._recModule.getRecordedFrameBlockFromModule(camera, buffer, currentSequence, startFrameInSequence, count));
        }

        /// <summary>
        /// Frame-by-frame export for all three sources: each frame is loaded into the playback
        /// window, read back as a raw or displayed image and handed to the plugin. Return codes
        /// match the blockwise path: 0 on completion or abort, -1 on init failure or a missing
        /// image, -2 when the plugin rejects an image.
        /// </summary>
        private Int32 DoDefaultImageExport(Int32 exportID, ref String errorMsg)
        {
            errorMsg = "";

            IntPtr buffer = IntPtr.Zero;
            IntPtr ptr = IntPtr.Zero;

            PluginInterface.ImageFormats imageFormat = new PluginInterface.ImageFormats();

            Int32 imageWidth = 0;
            Int32 imageHeight = 0;
            Int32 numberOfChannels = 0;
            Int32 anatomyOffset = 0;
            Int32 pixelBytes = 0;

            Double blockDrops = 0;
            String addInformation = "";
            Int32 sequenceNr = 0;

            List<Int64> exportList = this._exportList;
            Int64 allFramesToBeExported = 0;
            for (Int32 i = 0; i < exportList.Count<Int64>(); i += 2)
            {
                allFramesToBeExported += exportList[i + 1] - exportList[i] + 1;
            }
            if (this._statusPanel != null)
            {
                _statusPanel.startExport((Int64)1, allFramesToBeExported, this._exportDirectory);
            }

            // currentEditListIndex points at the end entry of the current range while
            // frameNumberToExport walks through it.
            Int32 currentEditListIndex = 0;
            // Read before the plugin is initialised, so the list needs at least one pair here.
            Int64 frameNumberToExport = exportList[currentEditListIndex];
            currentEditListIndex++;

            Int64 number = 0;
            Int64 exportedFramesAtEnd = 0;

            PluginInterface.ExportInformation exportInformation = new PluginInterface.ExportInformation();

            if (getExportInformation(exportID, exportList, ref exportInformation) != 0)
            {
                errorMsg = this._parent.EXPORT_INIT_FAILED;
                return -1;
            }

            if (this._exportPlugin.init(exportInformation) != 0)
            {
                errorMsg = this._parent.EXPORT_PLUGIN_INIT_FAILED;
                return -1;
            }
            try
            {
                // Runs once per planned frame; i + 1 is the progress value.
                for (Int64 i = 0; i <= allFramesToBeExported - 1; i++)
                {
                    if (_isExportAborted)
                    {
                        return 0;
                    }

                    if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                    {
                        // When the frame passes the current range end, the walk jumps to the next
                        // range start and the index points at its end. For example, [10,12,50,51]
                        // exports 10, 11, 12, 50, 51. The break ends the loop when no range is
                        // left.
                        if (frameNumberToExport > exportList[currentEditListIndex])
                        {
                            currentEditListIndex++;
                            if (currentEditListIndex > exportList.Count<Int64>() - 1)
                            {
                                break;
                            }
                            frameNumberToExport = exportList[currentEditListIndex];
                            currentEditListIndex++;
                        }
                        // Internal source: the frame comes from the module and is shown with its
                        // sequence number, drop count and extra information, and the export image
                        // is then read back from the playback window.
                        buffer = this._parent._recModule.getFramePointerFromModule(frameNumberToExport, ref sequenceNr, ref blockDrops, ref addInformation, exportID, false);
                        this._parent.updateRecordDisplay(exportID, buffer, frameNumberToExport, sequenceNr, blockDrops, addInformation);
                        if (_exportPlugin.isRAWFormat())
                        {
                            this._parent._playbackWnd[exportID].getRawImageSource(ref ptr, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref anatomyOffset);
                        }
                        else
                        {
                            this._parent._playbackWnd[exportID].getDisplayedImage(ref ptr, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref anatomyOffset, this._parent._saveExceptions);
                        }
                    }
                    else if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
                    {
                        if (frameNumberToExport > exportList[currentEditListIndex])
                        {
                            currentEditListIndex++;
                            if (currentEditListIndex > exportList.Count<Int64>() - 1)
                            {
                                break;
                            }
                            frameNumberToExport = exportList[currentEditListIndex];
                            currentEditListIndex++;
                        }
                        // External file: the parent loads the frame into the display; the same
                        // range walk decides the frame number.
                        _parent.displayExternalImageFromFile(frameNumberToExport, exportID);
                        if (_exportPlugin.isRAWFormat())
                        {
                            this._parent._playbackWnd[exportID].getRawImageSource(ref ptr, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref anatomyOffset);
                        }
                        else
                        {
                            this._parent._playbackWnd[exportID].getDisplayedImage(ref ptr, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref anatomyOffset, this._parent._saveExceptions);
                        }
                    }
                    else if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.SDCARD)
                    {
                        if (frameNumberToExport > exportList[currentEditListIndex])
                        {
                            currentEditListIndex++;
                            if (currentEditListIndex > exportList.Count<Int64>() - 1)
                            {
                                break;
                            }
                            frameNumberToExport = exportList[currentEditListIndex];
                            currentEditListIndex++;
                        }
                        // SD card: the parent loads the frame; unlike the other sources, no
                        // exportID is passed.
                        _parent.displayExternalImageFromSD(frameNumberToExport);
                        if (_exportPlugin.isRAWFormat())
                        {
                            this._parent._playbackWnd[exportID].getRawImageSource(ref ptr, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref anatomyOffset);
                        }
                        else
                        {
                            this._parent._playbackWnd[exportID].getDisplayedImage(ref ptr, ref imageFormat, ref imageWidth, ref imageHeight, ref numberOfChannels, ref pixelBytes, ref anatomyOffset, this._parent._saveExceptions);
                        }
                    }

                    // If the window returns no image, the export ends with -1 and no message, and
                    // Export shows the generic error text.
                    IntPtr imagePtr = ptr;

                    if (imagePtr == IntPtr.Zero)
                    {
                        return -1;
                    }
                    // Same naming as the blockwise path: export name, ten-digit frame number, dot,
                    // plugin type.
                    String fileName = String.Format(this._exportName + "{0:0000000000}", (frameNumberToExport)) + "." + _exportPlugin.getPluginType();

                    Int32 result = addImageToExporter(imagePtr, exportInformation.sizeX * exportInformation.sizeY, ref fileName);

                    if (result != 0)
                    {
                        errorMsg = this._parent.CANT_SAVE_FILE_TO_DISC + " " + frameNumberToExport.ToString();
                        return -2;
                    }

                    // number and exportedFramesAtEnd both count frames handed to the plugin: the
                    // first goes into the info file, the second decides how the plugin is closed.
                    number++;
                    exportedFramesAtEnd++;
                    frameNumberToExport++;

                    if (this._statusPanel != null)
                    {
                        this._statusPanel.setCurrentValue(i + 1);
                    }
                }
                return 0;
            }
            finally
            {
                if (this._statusPanel != null)
                {
                    this._statusPanel.stopExport();
                }

                // Writes the info file with the frames actually exported, on success, abort or
                // failure alike.
                this.createExportInfoFile(exportList, exportInformation, number);

                // Same close rule as the blockwise path: true only for a complete run that was not
                // aborted, not an autosave and not a sync record.
                if (exportedFramesAtEnd == allFramesToBeExported)
                {
                    if ((!this._isExportAborted) && (!this._isAutosaveExport) && !_syncRecord)
                    {
                        this._exportPlugin.close(true);
                    }
                    else
                    {
                        this._exportPlugin.close(false);
                    }
                }
                else
                {
                    this._exportPlugin.close(false);
                }
            }
        }

        /// <summary>
        /// Passes one image, or one block in container mode, to the plugin's addImage and returns
        /// its result. After an abort it skips the plugin and returns 0, so the caller continues
        /// until its own abort check returns.
        /// </summary>
        private Int32 addImageToExporter(IntPtr data, Int32 datasize, ref String fileName)
        {
            Int32 result = 0;
            if (!this._isExportAborted)
            {
                result = this._exportPlugin.addImage(data, datasize, ref fileName);
            }

            return result;
        }

        /// <summary>
        /// Entry point: attaches the status panel to the camera's playback window, chooses block or
        /// default mode, shows any error on that window, requests deletion of the export directory
        /// after an abort that asked for it, and always closes the status panel.
        /// </summary>
        public void Export()
        {
            Boolean singlestepable = false;
            
            // A true DownloadTest application property makes the blockwise export repeat until
            // aborted; when absent or false, it runs once.
            if (Application.Current.Properties.Contains("DownloadTest"))
            {
                singlestepable = Convert.ToBoolean(Application.Current.Properties["DownloadTest"]);
            }
            else
            {
                singlestepable = false;
            }

            try
            {
                if (this._statusPanel != null)
                {
                    // Checks the index range and that the window exists before attaching the
                    // progress control; every later window access repeats this check.
                    if ((this._exportID < this._parent._playbackWnd.Count) && (this._parent._playbackWnd[this._exportID] != null))
                    {
                        this._parent._playbackWnd[this._exportID].setExportProgressInfoControl(this._statusPanel);
                    }
                }

                Int32 maxFramesInBuffer = 0;
                Int32 anatomyOffset = 0;

                Boolean isBlockTransferPossible = false;

                // Block mode needs an internal source and a module that reports block-transfer
                // support for this camera.
                if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                {
                    if (this._parent._recModule.isBlockTransferSupportedByModule(this._exportID, ref maxFramesInBuffer, ref anatomyOffset))
                    {
                        isBlockTransferPossible = true;
                    }
                }

                Int32 errorCode = 0;

                if ((this._exportSourceFileMode == PluginInterface.OpenFilesMode.INTERNALFILE) && (isBlockTransferPossible))
                {
                    this._usedExportMode = EXPORT_MODE.BLOCK;
                    // The abort flag is reset here, so an abort issued before Export starts has no
                    // effect on this run.
                    this._isExportAborted = false;

                    String errorMessage = "";

                    // Repeats only while singlestepable is true; an abort leaves the loop through
                    // the break below.
                    do
                    {
                        errorCode = this.DoBlockwiseImageExport(this._exportID, ref errorMessage);

                        // Only the negative codes (-1 and -2) show an error; the returned message
                        // is preferred over the generic ERROR_DURING_IMAGE_EXPORT text.
                        if (errorCode < 0)
                        {
                            if ((this._exportID < this._parent._playbackWnd.Count) && (this._parent._playbackWnd[this._exportID] != null))
                            {
                                this._parent._playbackWnd[this._exportID].EnableInfoPanel(true, DisplayWindow.CameraDisplay.InformationLineMode.ERROR);
                                if (errorMessage != String.Empty)
                                {
                                    this._parent._playbackWnd[this._exportID].SetDisplayWndInfo(errorMessage);
                                }
                                else
                                {
                                    this._parent._playbackWnd[this._exportID].SetDisplayWndInfo(this._parent.ERROR_DURING_IMAGE_EXPORT);
                                }
                            }
                        }

                        // Deletion is requested only when the abort asked for it; the panel's
                        // abort button always does.
                        if (this._isExportAborted)
                        {
                            if (this._requestToDeleteFiles)
                            {
                                this._parent.requestToDeleteDirectory(_exportDirectory);
                            }
                            break;
                        }

                    } while (singlestepable);
                }
                else
                {
                    // Default mode covers external files, SD cards, and internal records without
                    // block support.
                    this._usedExportMode = EXPORT_MODE.DEFAULT;
                    this._isExportAborted = false;

                    String errorMessage = "";
                    errorCode = this.DoDefaultImageExport(this._exportID, ref errorMessage);

                    if (errorCode < 0)
                    {
                        if ((this._exportID < this._parent._playbackWnd.Count) && (this._parent._playbackWnd[this._exportID] != null))
                        {
                            this._parent._playbackWnd[this._exportID].EnableInfoPanel(true, DisplayWindow.CameraDisplay.InformationLineMode.ERROR);
                            if (errorMessage != String.Empty)
                            {
                                this._parent._playbackWnd[this._exportID].SetDisplayWndInfo(errorMessage);
                            }
                            else
                            {
                                this._parent._playbackWnd[this._exportID].SetDisplayWndInfo(this._parent.ERROR_DURING_IMAGE_EXPORT);
                            }
                        }
                    }
                    // Same abort handling as block mode, without the repeat loop.
                    if (this._isExportAborted)
                    {
                        if (this._requestToDeleteFiles)
                        {
                            this._parent.requestToDeleteDirectory(_exportDirectory);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the export throws, so the panel is always removed and the
                // displays are turned back on.
                this.closeStatusPanel();
            }
        }

        /// <summary>
        /// Builds the plugin's ExportInformation. It loads frame 0 into the playback window to
        /// learn size, stride and pixel format, then fills in record metadata, the export name, the
        /// crop-adjusted image region, record markers and sequence info from the selected source.
        /// Returns -1 when sequence info fails and 0 otherwise; exceptions outside the local try
        /// blocks reach the caller.
        /// </summary>
        private Int32 getExportInformation(Int32 exportID, List<Int64> exportList, ref PluginInterface.ExportInformation exportInfo)
        {
            IntPtr buffer = IntPtr.Zero;

            Double bayerRed = 0;
            Double bayerGreen = 0;
            Double bayerBlue = 0;
            // Bayer and gamma factors are read from the playback window for every source, before
            // the source branch.
            this._parent._playbackWnd[exportID].getBayerFactors(ref bayerRed, ref bayerGreen, ref bayerBlue);

            Double gammaRed = 0;
            Double gammaGreen = 0;
            Double gammaBlue = 0;
            this._parent._playbackWnd[exportID].getGammaFactors(ref gammaRed, ref gammaGreen, ref gammaBlue);

            PluginInterface.ImageFormats format = new PluginInterface.ImageFormats();

            String exportFormat = "";
            Int32 sizeX = 0;
            Int32 sizeY = 0;
            Int32 numCh = 0;
            Int32 offset = 0;
            Int32 pixBytes = 0;

            if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
            {
                Int32 addSeqInfo = 0;
                Double blockDrops = 0;
                String addInformation = "";

                // Frame 0 is displayed so that the window reports the format and size the export
                // will produce; the display shows frame 0 afterwards.
                IntPtr ptr = this._parent._recModule.getFramePointerFromModule(0, ref addSeqInfo, ref blockDrops, ref addInformation, exportID, false);

                this._parent.updateRecordDisplay(exportID, ptr, 0, addSeqInfo, blockDrops, addInformation);

                if (this._exportPlugin.isRAWFormat())
                {
                    this._parent._playbackWnd[exportID].getRawImageSource(ref buffer, ref format, ref sizeX, ref sizeY, ref numCh, ref pixBytes, ref offset);
                    exportFormat = format.format.ToString();
                }
                else
                {
                    this._parent._playbackWnd[exportID].getDisplayedImage(ref buffer, ref format, ref sizeX, ref sizeY, ref numCh, ref pixBytes, ref offset, this._parent._saveExceptions);
                    exportFormat = format.format.ToString();

                    // exportFormat keeps the original format name, but for these overlay and
                    // planar types format.format becomes MONO12, so the plugin receives MONO12
                    // while the info file names the original format. RAW plugins skip this
                    // replacement.
                    if (format.format == PluginInterface.ImageFormats.ImageType.BAYER_OVERLAY || format.format == PluginInterface.ImageFormats.ImageType.RGB24_PLANAR || format.format == PluginInterface.ImageFormats.ImageType.RGB24_OVERLAY || format.format == PluginInterface.ImageFormats.ImageType.HSV_OVERLAY)
                    {
                        format.format = PluginInterface.ImageFormats.ImageType.MONO12;
                    }
                }

                // Read from application properties; the cast gives null when the property is
                // missing.
                exportInfo.applicationName = (String)Application.Current.Properties["AppTitle"];
                exportInfo.exportDirectory = this._exportDirectory;
                String dateAndTime = "";
                try
                {
                    // A record start time that cannot be parsed falls into the catch and leaves
                    // dateAndTime empty.
                    DateTime date = DateTime.Parse(this._parent._recInfo[exportID].recordStartTime);
                    String datePattern = "yyyyMMdd";
                    String timePattern;

                    // The en-US culture gets a 12-hour clock with AM/PM, and every other culture a
                    // 24-hour clock. The text becomes "yyyyMMdd_" plus the time, is passed through
                    // checkFileNameForInvalidChars, and then has its spaces replaced by
                    // underscores.
                    if (System.Threading.Thread.CurrentThread.CurrentCulture.ToString() == "en-US")
                    {
                        timePattern = "hh:mm:ss tt";
                    }
                    else
                    {
                        timePattern = "HH:mm:ss";
                    }
                    dateAndTime = date.ToString(datePattern) + "_" + date.ToString(timePattern);

                    this._parent.checkFileNameForInvalidChars(ref dateAndTime);

                    dateAndTime = dateAndTime.Replace(" ", "_");
                }
                catch (Exception)
                {
                    dateAndTime = "";
                }

                // Autosave exports never carry the record date and time in their name.
                if (this._isAutosaveExport)
                {
                    dateAndTime = "";
                }

                // The name is built as [exportName_][dateAndTime_]exportDate, leaving out empty
                // parts; for example, name "run", date-time D and date E give "run_D_E".
                if (dateAndTime == "")
                {
                    if (this._exportName == String.Empty)
                    {
                        exportInfo.exportName = this._exportDate;
                    }
                    else
                    {
                        exportInfo.exportName = this._exportName + "_" + this._exportDate;
                    }
                }
                else
                {
                    if (this._exportName == String.Empty)
                    {
                        exportInfo.exportName = dateAndTime + "_" + this._exportDate;
                    }
                    else
                    {
                        exportInfo.exportName = this._exportName + "_" + dateAndTime + "_" + this._exportDate;
                    }
                }

                // When the record source path is non-empty, source gets just the file name if the
                // file exists and "" otherwise; an empty path leaves exportInfo.source unchanged.
                try
                {
                    if (this._parent._recInfo[exportID].source != "")
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(this._parent._recInfo[exportID].source);
                        if (fi.Exists)
                        {
                            exportInfo.source = fi.Name;
                        }
                        else
                        {
                            exportInfo.source = "";
                        }
                    }
                }
                catch (Exception)
                {
                    exportInfo.source = "";
                }
                exportInfo.recordAnnotation = this._parent._recInfo[exportID].information;

                exportInfo.offsetX = this._parent._recInfo[exportID].imageOffsetX;
                exportInfo.offsetY = this._parent._recInfo[exportID].imageOffsetY;
                exportInfo.sizeX = sizeX;
                exportInfo.sizeY = sizeY;
                exportInfo.stride = pixBytes;
                exportInfo.format.format = format.format;
                exportInfo.format.quadModeEnabled = format.quadModeEnabled;
                exportInfo.shutterTime = this._parent._recInfo[exportID].shuttertime;
                exportInfo.model = this._parent._recInfo[exportID].model;
                exportInfo.manufacturer = this._parent._recInfo[exportID].manufacturer;
                exportInfo.frameRate = this._parent._recInfo[exportID].framerate;
                exportInfo.cameraName = this._parent._recInfo[exportID].cameraName;
                exportInfo.serialnumber = this._parent._recInfo[exportID].serialnumber;
                exportInfo.firmware = this._parent._recInfo[exportID].firmware;
                exportInfo.exportComment = _exportComment;
                exportInfo.bayerInfo.bayerBlue = bayerBlue;
                exportInfo.bayerInfo.bayerRed = bayerRed;
                exportInfo.bayerInfo.bayerGreen = bayerGreen;
                exportInfo.gammaInfo.gammaBlue = gammaBlue;
                exportInfo.gammaInfo.gammaRed = gammaRed;
                exportInfo.gammaInfo.gammaGreen = gammaGreen;
                exportInfo.recordStartTime = this._parent._recInfo[exportID].recordStartTime;
                exportInfo.timerBasis = this._parent._recInfo[exportID].timerBasis;
                exportInfo.exportFormat = exportFormat;
                exportInfo.irigBEnabled = this._parent._recInfo[exportID].irigBEnabled;
                exportInfo.mdiosEnabled = this._parent._recInfo[exportID].mdiosEnabled;
                exportInfo.triggerTickCountFrequency = this._parent._recInfo[exportID].triggerTickCountFrequency;

                // Exceptions are used for branching here: a disabled region, a failed crop check
                // or any other error all reach the catch, which writes a disabled, all-zero
                // region.
                try
                {
                    if (this._parent._recInfo[exportID].imageBLITZ.enabled)
                    {
                        Int32 imgBLITZX = this._parent._recInfo[exportID].imageBLITZ.offsetX;
                        Int32 imgBLITZY = this._parent._recInfo[exportID].imageBLITZ.offsetY;
                        Int32 imgBLITZWidth = this._parent._recInfo[exportID].imageBLITZ.sizeX;
                        Int32 imgBLITZHeight = this._parent._recInfo[exportID].imageBLITZ.sizeY;

                        if (this._exportCropParams.active)
                        {
                            if (!computeImageBLITZRegion(this._exportCropParams.OffsetX, this._exportCropParams.OffsetY, this._exportCropParams.Width, this._exportCropParams.Height, ref imgBLITZX, ref imgBLITZY, ref imgBLITZWidth, ref imgBLITZHeight))
                            {
                                throw new Exception();
                            }
                        }

                        exportInfo.imageBLITZ.enabled = true;
                        exportInfo.imageBLITZ.offsetX = imgBLITZX;
                        exportInfo.imageBLITZ.offsetY = imgBLITZY;
                        exportInfo.imageBLITZ.sizeX = imgBLITZWidth;
                        exportInfo.imageBLITZ.sizeY = imgBLITZHeight;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch (Exception)
                {
                    exportInfo.imageBLITZ.enabled = false;
                    exportInfo.imageBLITZ.offsetX = 0;
                    exportInfo.imageBLITZ.offsetY = 0;
                    exportInfo.imageBLITZ.sizeX = 0;
                    exportInfo.imageBLITZ.sizeY = 0;
                }

                exportInfo.analogConverterInfo.m_IOsAvailable = this._parent._recInfo[exportID].analogConverterInfo.m_IOsAvailable;
                exportInfo.analogConverterInfo.m_AnalogConverterA = this._parent._recInfo[exportID].analogConverterInfo.m_AnalogConverterA;
                exportInfo.analogConverterInfo.m_AnalogConverterB = this._parent._recInfo[exportID].analogConverterInfo.m_AnalogConverterB;
                exportInfo.analogConverterInfo.m_AnalogConverterUnit = this._parent._recInfo[exportID].analogConverterInfo.m_AnalogConverterUnit;

                // burstCountModulo is passed only when the whole record is exported, that is, when
                // the range lengths add up to numberOfImages.
                if (this._parent._recInfo[exportID].burstCountModulo > 0)
                {
                    Int64 currentFrameCount = 0;

                    for (Int32 j = 0; j < exportList.Count<Int64>(); j += 2)
                    {
                        currentFrameCount += exportList[j + 1] - exportList[j] + 1;
                    }

                    if (currentFrameCount == this._parent._recInfo[exportID].numberOfImages)
                    {
                        exportInfo.burstCountModulo = this._parent._recInfo[exportID].burstCountModulo;
                    }
                }

                // Markers are moved onto the exported timeline: new position = frames in earlier
                // ranges + offset into this range. For example, with ranges [10,20] and [50,60], a
                // marker at 55 becomes 11 + 5 = 16, and a marker at 30 is dropped.
                Int64 compensateDroppedFrames = 0;

                for (Int32 j = 0; j < exportList.Count<Int64>(); j += 2)
                {
                    Int64 currentStartFrame = exportList[j];
                    Int64 currentEndFrame = exportList[j + 1];
                    Int64 currentFrameCount = currentEndFrame - currentStartFrame + 1;

                    // Each marker is tested against every range, so a marker inside overlapping
                    // ranges is added once per range.
                    for (Int32 l = 0; l < this._parent._recInfo[exportID].recordMarkers.Count<PluginInterface.RecordMarker>(); l++)
                    {
                        Int64 currentRecordMarkerPosition = this._parent._recInfo[exportID].recordMarkers[l]._position;
                        Int32 currentMarkerType = this._parent._recInfo[exportID].recordMarkers[l]._type;

                        if ((currentRecordMarkerPosition >= currentStartFrame) && (currentRecordMarkerPosition <= currentEndFrame))
                        {
                            currentRecordMarkerPosition = compensateDroppedFrames + currentRecordMarkerPosition - currentStartFrame;
                            if (currentRecordMarkerPosition >= 0)
                            {
                                exportInfo.recordMarkers.Add(new PluginInterface.RecordMarker(currentRecordMarkerPosition, currentMarkerType));
                            }
                        }
                    }
                    // Adds this range's length so that markers in later ranges are shifted past
                    // it.
                    compensateDroppedFrames += currentFrameCount;
                }

                // Sequence entries are appended last; a failure there makes the whole information
                // step fail.
                if (getExportSequenceInformation(exportID, exportList, ref exportInfo) != 0)
                {
                    return -1;
                }
            }
            else if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
            {
                // External file: frame 0 is loaded with -1 as the second argument, and the
                // displayed image is used whatever kind of plugin is active.
                this._parent.displayExternalImageFromFile(0, -1);

                this._parent._playbackWnd[exportID].getDisplayedImage(ref buffer, ref format, ref sizeX, ref sizeY, ref numCh, ref pixBytes, ref offset, this._parent._saveExceptions);
                exportFormat = format.format.ToString();

                if (format.format == PluginInterface.ImageFormats.ImageType.BAYER_OVERLAY || format.format == PluginInterface.ImageFormats.ImageType.RGB24_PLANAR || format.format == PluginInterface.ImageFormats.ImageType.RGB24_OVERLAY || format.format == PluginInterface.ImageFormats.ImageType.HSV_OVERLAY)
                {
                    format.format = PluginInterface.ImageFormats.ImageType.MONO12;
                }

                exportInfo.source = this._parent._externalImageInfoList[exportID]._source;
                exportInfo.exportDirectory = this._exportDirectory;
                // Same naming as the internal branch, minus the record date and time.
                exportInfo.exportName = (this._exportName == String.Empty) ? this._exportDate : this._exportName + "_" + this._exportDate;
                exportInfo.sizeX = sizeX;
                exportInfo.sizeY = sizeY;
                exportInfo.stride = pixBytes;
                exportInfo.model = this._parent._externalImageInfoList[exportID]._camera;
                exportInfo.recordStartTime = this._parent._externalImageInfoList[exportID]._recordDate;
                exportInfo.frameRate = this._parent._externalImageInfoList[exportID]._framerate;
                exportInfo.shutterTime = this._parent._externalImageInfoList[exportID]._exposureTime;
                exportInfo.recordAnnotation = this._parent._externalImageInfoList[exportID]._externalImageInfoComment;
                exportInfo.format.format = format.format;
                exportInfo.exportFormat = exportFormat;
                exportInfo.bayerInfo.bayerBlue = bayerBlue;
                exportInfo.bayerInfo.bayerRed = bayerRed;
                exportInfo.bayerInfo.bayerGreen = bayerGreen;
                exportInfo.gammaInfo.gammaBlue = gammaBlue;
                exportInfo.gammaInfo.gammaRed = gammaRed;
                exportInfo.gammaInfo.gammaGreen = gammaGreen;

                // For this source getExportSequenceInformation adds no entries; it fails only on a
                // null list or an exception.
                if (getExportSequenceInformation(exportID, exportList, ref exportInfo) != 0)
                {
                    return -1;
                }

                // Same region and crop handling as for internal records, using the external
                // image's region data.
                try
                {
                    if (this._parent._externalImageInfoList[exportID]._imageBlitz.enabled)
                    {
                        Int32 imgBLITZX = this._parent._externalImageInfoList[exportID]._imageBlitz.offsetX;
                        Int32 imgBLITZY = this._parent._externalImageInfoList[exportID]._imageBlitz.offsetY;
                        Int32 imgBLITZWidth = this._parent._externalImageInfoList[exportID]._imageBlitz.sizeX;
                        Int32 imgBLITZHeight = this._parent._externalImageInfoList[exportID]._imageBlitz.sizeY;

                        if (this._exportCropParams.active)
                        {
                            if (!computeImageBLITZRegion(this._exportCropParams.OffsetX, this._exportCropParams.OffsetY, this._exportCropParams.Width, this._exportCropParams.Height, ref imgBLITZX, ref imgBLITZY, ref imgBLITZWidth, ref imgBLITZHeight))
                            {
                                throw new Exception();
                            }
                        }

                        exportInfo.imageBLITZ.enabled = true;
                        exportInfo.imageBLITZ.offsetX = imgBLITZX;
                        exportInfo.imageBLITZ.offsetY = imgBLITZY;
                        exportInfo.imageBLITZ.sizeX = imgBLITZWidth;
                        exportInfo.imageBLITZ.sizeY = imgBLITZHeight;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch (Exception)
                {
                    exportInfo.imageBLITZ.enabled = false;
                    exportInfo.imageBLITZ.offsetX = 0;
                    exportInfo.imageBLITZ.offsetY = 0;
                    exportInfo.imageBLITZ.sizeX = 0;
                    exportInfo.imageBLITZ.sizeY = 0;
                }
            }
            else if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.SDCARD)
            {
                // SD card: there is no record info, so the offsets, shutter time, manufacturer,
                // camera name, serial and firmware are fixed empty or zero values, and the start
                // time is "Unknown".
                this._parent.displayExternalImageFromSD(0);

                if (this._exportPlugin.isRAWFormat())
                {
                    this._parent._playbackWnd[exportID].getRawImageSource(ref buffer, ref format, ref sizeX, ref sizeY, ref numCh, ref pixBytes, ref offset);
                    exportFormat = format.format.ToString();
                }
                else
                {
                    this._parent._playbackWnd[exportID].getDisplayedImage(ref buffer, ref format, ref sizeX, ref sizeY, ref numCh, ref pixBytes, ref offset, this._parent._saveExceptions);
                    exportFormat = format.format.ToString();

                    if (format.format == PluginInterface.ImageFormats.ImageType.BAYER_OVERLAY || format.format == PluginInterface.ImageFormats.ImageType.RGB24_PLANAR || format.format == PluginInterface.ImageFormats.ImageType.RGB24_OVERLAY || format.format == PluginInterface.ImageFormats.ImageType.HSV_OVERLAY)
                    {
                        format.format = PluginInterface.ImageFormats.ImageType.MONO12;
                    }
                }

                exportInfo.applicationName = (String)Application.Current.Properties["AppTitle"];
                exportInfo.exportDirectory = this._exportDirectory;
                if (this._exportName == String.Empty)
                {
                    exportInfo.exportName = this._exportDate;
                }
                else
                {
                    exportInfo.exportName = this._exportName + "_" + this._exportDate;
                }
                exportInfo.exportFormat = exportFormat;
                exportInfo.offsetX = 0;
                exportInfo.offsetY = 0;
                exportInfo.sizeX = sizeX;
                exportInfo.sizeY = sizeY;
                exportInfo.stride = pixBytes;
                exportInfo.format.format = format.format;
                exportInfo.format.quadModeEnabled = format.quadModeEnabled;
                exportInfo.shutterTime = 0;
                exportInfo.model = this._parent._sdImporter.cameraModel;
                exportInfo.manufacturer = "";
                exportInfo.frameRate = this._parent._sdImporter.framerate;
                exportInfo.cameraName = "";
                exportInfo.serialnumber = "";
                exportInfo.firmware = "";
                exportInfo.exportComment = _exportComment;
                exportInfo.bayerInfo.bayerBlue = bayerBlue;
                exportInfo.bayerInfo.bayerRed = bayerRed;
                exportInfo.bayerInfo.bayerGreen = bayerGreen;
                exportInfo.gammaInfo.gammaBlue = gammaBlue;
                exportInfo.gammaInfo.gammaRed = gammaRed;
                exportInfo.gammaInfo.gammaGreen = gammaGreen;
                exportInfo.recordStartTime = "Unknown";
                exportInfo.timerBasis = this._parent._sdImporter.timerBasis;
                // Uses the SD importer's sequence tables through the SDCARD branch of
                // getExportSequenceInformation.
                if (getExportSequenceInformation(exportID, exportList, ref exportInfo) != 0)
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Checks that the region lies entirely inside the crop rectangle and moves its offset onto
        /// the crop origin; width and height stay unchanged. Returns false and leaves the refs
        /// untouched when any edge sticks out. For example, crop (100, 50, 800, 600) and region
        /// (200, 100, 400, 300): 100 &lt;= 200, 50 &lt;= 100, 900 &gt;= 600 and 650 &gt;= 400, so
        /// the offset becomes (100, 50).
        /// </summary>
        private Boolean computeImageBLITZRegion(Int32 cropX, Int32 cropY, Int32 cropWidth, Int32 cropHeight, ref Int32 imgBLITZX, ref Int32 imgBLITZY, ref Int32 imgBLITZWidth, ref Int32 imgBLITZHeight)
        {
            Boolean IImageBLITZError = false;
            if ((cropX > imgBLITZX) || (cropY > imgBLITZY) || ((cropX + cropWidth < imgBLITZWidth + imgBLITZX)) || ((cropY + cropHeight < imgBLITZHeight + imgBLITZY)))
            {
                IImageBLITZError = true;
            }

            if (IImageBLITZError)
            {
                return false;
            }

            imgBLITZX = imgBLITZX - cropX;
            imgBLITZY = imgBLITZY - cropY;

            return true;
        }

        /// <summary>
        /// Writes export.exp in the export directory as INI sections through IniHelper, with a key
        /// set that depends on the source mode. It is called from the finally blocks, so it also
        /// runs after an abort or failure, with the count of frames actually exported.
        /// </summary>
        private void createExportInfoFile(List<Int64> exportList, PluginInterface.ExportInformation exportInfo, Int64 exportedFrames)
        {
            // The path is joined with a backslash; an existing export.exp there is written into.
            IniHelper.IniFile ifile = new IniHelper.IniFile(this._exportDirectory + "\\export.exp");
            if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
            {
                ifile.IniWriteValue("COMMENT", "Comment", exportInfo.exportComment);
                ifile.IniWriteValue("COMMENT", "RecordAnnotation", exportInfo.recordAnnotation);
                ifile.IniWriteValue("EXPORTINFO", "Type", this._exportPlugin.getPluginType());
                ifile.IniWriteValue("EXPORTINFO", "Name", this._exportName);
                ifile.IniWriteValue("EXPORTINFO", "Mode", "Single");
                // Source falls back to the camera model when the record's source file name is
                // empty.
                if (exportInfo.source == "")
                {
                    ifile.IniWriteValue("EXPORTINFO", "Source", exportInfo.model);
                }
                else
                {
                    ifile.IniWriteValue("EXPORTINFO", "Source", exportInfo.source);
                }
                ifile.IniWriteValue("CAMERA", "Manufacturer", exportInfo.manufacturer);
                ifile.IniWriteValue("CAMERA", "Model", exportInfo.model);
                ifile.IniWriteValue("CAMERA", "Framerate", exportInfo.frameRate.ToString());
                ifile.IniWriteValue("CAMERA", "Shuttertime", exportInfo.shutterTime.ToString());
                ifile.IniWriteValue("CAMERA", "Serial", exportInfo.serialnumber.ToString());
                ifile.IniWriteValue("CAMERA", "Firmware", exportInfo.firmware.ToString());

                if (exportInfo.imageBLITZ.enabled == true)
                {
                    ifile.IniWriteValue("ImageBLITZ", "OffsetX", exportInfo.imageBLITZ.offsetX.ToString());
                    ifile.IniWriteValue("ImageBLITZ", "OffsetY", exportInfo.imageBLITZ.offsetY.ToString());
                    ifile.IniWriteValue("ImageBLITZ", "Width", exportInfo.imageBLITZ.sizeX.ToString());
                    ifile.IniWriteValue("ImageBLITZ", "Height", exportInfo.imageBLITZ.sizeY.ToString());
                }

                ifile.IniWriteValue("RECORD", "StartTime", exportInfo.recordStartTime.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageWidth", exportInfo.sizeX.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageHeight", exportInfo.sizeY.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageFormat", exportInfo.exportFormat);

                // Bayer factors are written only for the four Bayer format names; exportFormat
                // holds the enum name as a string.
                if ((exportInfo.exportFormat == "BAYER_BGGR") || (exportInfo.exportFormat == "BAYER_GBRG") || (exportInfo.exportFormat == "BAYER_GRBG") || (exportInfo.exportFormat == "BAYER_RGGB"))
                {
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerRed", exportInfo.bayerInfo.bayerRed.ToString());
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerGreen", exportInfo.bayerInfo.bayerGreen.ToString());
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerBlue", exportInfo.bayerInfo.bayerBlue.ToString());
                }

                // Writes one key set per sequence entry, with a two-digit index suffix such as
                // NumberofFrames_00 and NumberofFrames_01; it reads numberOfSequences entries from
                // sequenceInfo.
                for (Int32 j = 0; j < exportInfo.numberOfSequences; j++)
                {
                    ifile.IniWriteValue("SEQUENCEINFORMATION", string.Format("NumberofFrames_{0:d2}", j), exportInfo.sequenceInfo[j].numberOfFramesInSequence.ToString());
                    ifile.IniWriteValue("SEQUENCEINFORMATION", string.Format("TriggerFrameNumber_{0:d2}", j), exportInfo.sequenceInfo[j].triggerOnFrameInSequence.ToString());
                    ifile.IniWriteValue("SEQUENCEINFORMATION", string.Format("TriggerRefTime_{0:d2}", j), exportInfo.sequenceInfo[j].triggerTimeStampInSequence.ToString());
                }
            }
            else if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
            {
                // External files write the worker's own comment, no record annotation, no camera
                // serial or firmware, and no sequence section.
                ifile.IniWriteValue("COMMENT", "Comment", this._exportComment);
                ifile.IniWriteValue("EXPORTINFO", "Type", this._exportPlugin.getPluginType());
                ifile.IniWriteValue("EXPORTINFO", "Name", this._exportName);
                ifile.IniWriteValue("EXPORTINFO", "Mode", "Single");
                ifile.IniWriteValue("EXPORTINFO", "Source", exportInfo.source);
                ifile.IniWriteValue("CAMERA", "Model", exportInfo.model);
                ifile.IniWriteValue("CAMERA", "Framerate", exportInfo.frameRate.ToString());
                ifile.IniWriteValue("CAMERA", "Shuttertime", exportInfo.shutterTime.ToString());
                ifile.IniWriteValue("RECORD", "StartTime", exportInfo.recordStartTime.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageWidth", exportInfo.sizeX.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageHeight", exportInfo.sizeY.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageFormat", exportInfo.exportFormat);

                if ((exportInfo.exportFormat == "BAYER_BGGR") || (exportInfo.exportFormat == "BAYER_GBRG") || (exportInfo.exportFormat == "BAYER_GRBG") || (exportInfo.exportFormat == "BAYER_RGGB"))
                {
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerRed", exportInfo.bayerInfo.bayerRed.ToString());
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerGreen", exportInfo.bayerInfo.bayerGreen.ToString());
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerBlue", exportInfo.bayerInfo.bayerBlue.ToString());
                }

                if (exportInfo.imageBLITZ.enabled == true)
                {
                    ifile.IniWriteValue("ImageBLITZ", "OffsetX", exportInfo.imageBLITZ.offsetX.ToString());
                    ifile.IniWriteValue("ImageBLITZ", "OffsetY", exportInfo.imageBLITZ.offsetY.ToString());
                    ifile.IniWriteValue("ImageBLITZ", "Width", exportInfo.imageBLITZ.sizeX.ToString());
                    ifile.IniWriteValue("ImageBLITZ", "Height", exportInfo.imageBLITZ.sizeY.ToString());
                }
            }
            else if (this._exportSourceFileMode == PluginInterface.OpenFilesMode.SDCARD)
            {
                ifile.IniWriteValue("COMMENT", "Comment", exportInfo.exportComment);
                ifile.IniWriteValue("EXPORTINFO", "Type", this._exportPlugin.getPluginType());
                ifile.IniWriteValue("EXPORTINFO", "Name", this._exportName);
                ifile.IniWriteValue("EXPORTINFO", "Mode", "Single");
                // SD card exports name a fixed source text instead of a file.
                ifile.IniWriteValue("EXPORTINFO", "Source", "SD card");
                ifile.IniWriteValue("CAMERA", "Manufacturer", exportInfo.manufacturer);
                ifile.IniWriteValue("CAMERA", "Model", exportInfo.model);
                ifile.IniWriteValue("CAMERA", "Framerate", exportInfo.frameRate.ToString());
                ifile.IniWriteValue("CAMERA", "Shuttertime", exportInfo.shutterTime.ToString());
                ifile.IniWriteValue("CAMERA", "Serial", exportInfo.serialnumber.ToString());
                ifile.IniWriteValue("CAMERA", "Firmware", exportInfo.firmware.ToString());
                ifile.IniWriteValue("RECORD", "StartTime", exportInfo.recordStartTime.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageWidth", exportInfo.sizeX.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageHeight", exportInfo.sizeY.ToString());
                ifile.IniWriteValue("IMAGEDESCRIPTION", "ImageFormat", exportInfo.exportFormat);

                if ((exportInfo.exportFormat == "BAYER_BGGR") || (exportInfo.exportFormat == "BAYER_GBRG") || (exportInfo.exportFormat == "BAYER_GRBG") || (exportInfo.exportFormat == "BAYER_RGGB"))
                {
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerRed", exportInfo.bayerInfo.bayerRed.ToString());
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerGreen", exportInfo.bayerInfo.bayerGreen.ToString());
                    ifile.IniWriteValue("IMAGEDESCRIPTION", "BayerBlue", exportInfo.bayerInfo.bayerBlue.ToString());
                }

                for (Int32 j = 0; j < exportInfo.numberOfSequences; j++)
                {
                    ifile.IniWriteValue("SEQUENCEINFORMATION", string.Format("NumberofFrames_{0:d2}", j), exportInfo.sequenceInfo[j].numberOfFramesInSequence.ToString());
                    ifile.IniWriteValue("SEQUENCEINFORMATION", string.Format("TriggerFrameNumber_{0:d2}", j), exportInfo.sequenceInfo[j].triggerOnFrameInSequence.ToString());
                    ifile.IniWriteValue("SEQUENCEINFORMATION", string.Format("TriggerRefTime_{0:d2}", j), exportInfo.sequenceInfo[j].triggerTimeStampInSequence.ToString());
                }
            }

            // Non-container plugins get one EXPORTEDIMAGES entry per range, keyed by range index
            // with value "start-end:count"; for example, [10,20] gives key "0" with "10-20:11".
            if (!this._exportPlugin.isContainerFormat())
            {
                Int64 number = 0;
                for (Int32 j = 0; j < exportList.Count<Int64>(); j += 2)
                {
                    ifile.IniWriteValue("EXPORTEDIMAGES", number.ToString(), exportList[j].ToString() + "-" + exportList[j + 1].ToString() + ":" + (exportList[j + 1] - exportList[j] + 1).ToString());
                    number++;
                }
            }

            // Written for every mode, and holds the number of frames actually handed to the
            // plugin, not the planned total.
            ifile.IniWriteValue("RECORD", "ImageCount", exportedFrames.ToString());
        }

        /// <summary>
        /// Called from the constructor, so the panel exists before Export runs. Its initial display
        /// setting comes from the app settings, its abort and display-toggle events are wired to
        /// this worker, and its format box shows the plugin type.
        /// </summary>
        private void createStatusPanel()
        {
            this._statusPanel = new SaveStatusPanel(this._parent._appSettings.displayWhileExport);
            this._statusPanel.abortClicked += new EventHandler<EventArgs>(win_abortClicked);
            this._statusPanel.displayWhileExportClicked += new EventHandler<PluginInterface.BooleanArgs>(_statusPanel_displayWhileExportClicked);
            this._statusPanel.formatTB.Text = _exportPlugin.getPluginType();
            this._statusPanel.formatTB.ToolTip = _exportPlugin.getPluginType();
        }

        private void closeStatusPanel()
        {
            if (this._statusPanel != null)
            {
                // Removing a new delegate for the same method and target detaches the handler
                // subscribed in createStatusPanel.
                this._statusPanel.abortClicked -= new EventHandler<EventArgs>(win_abortClicked);
                this._statusPanel.displayWhileExportClicked -= new EventHandler<PluginInterface.BooleanArgs>(_statusPanel_displayWhileExportClicked);
                this._statusPanel.deletePanel();
            }
            // Detaches the progress control from the camera's playback window, with the same index
            // and null check as Export.
            if ((this._exportID < this._parent._playbackWnd.Count) && (this._parent._playbackWnd[this._exportID] != null))
            {
                this._parent._playbackWnd[this._exportID].setExportProgressInfoControl(null);
            }
            this._statusPanel = null;
            // After every export, the display setting is turned back on and every non-null
            // playback window is activated; exceptions here are ignored.
            try
            {
                this._parent._appSettings.displayWhileExport = true;
                foreach (DisplayWindow.CameraDisplay win in this._parent._playbackWnd)
                {
                    if (win != null)
                    {
                        win.SetDisplayActive(true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the panel's toggle value in the app settings and applies it to every non-null
        /// playback window; exceptions are ignored.
        /// </summary>
        void _statusPanel_displayWhileExportClicked(object sender, PluginInterface.BooleanArgs e)
        {
            try
            {
                this._parent._appSettings.displayWhileExport = e._value;
                foreach (DisplayWindow.CameraDisplay win in this._parent._playbackWnd)
                {
                    if (win != null)
                    {
                        win.SetDisplayActive(this._parent._appSettings.displayWhileExport);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The panel's abort button always asks for the exported files to be deleted.
        /// </summary>
        private void win_abortClicked(object sender, EventArgs e)
        {
            this.abort(true);
        }

        /// <summary>
        /// Only the first call after Export starts takes effect, so the requestToDeleteFiles of
        /// that call is the one kept. In block mode it also asks the module to abort the block
        /// request for this camera.
        /// </summary>
        public void abort(Boolean requestToDeleteFiles)
        {
            if (!this._isExportAborted)
            {
                this._requestToDeleteFiles = requestToDeleteFiles;
                this._isExportAborted = true;
                // Default mode has no pending module request; the frame loop stops at its next
                // abort check.
                if (this._usedExportMode == EXPORT_MODE.BLOCK)
                {
                    this._parent._recModule.abortBlockRequestInModule(this._exportID);
                }
            }
        }
        #endregion //public methods
    }
}
