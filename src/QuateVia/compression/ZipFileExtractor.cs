/*
 * Extracts zip archives into folders with FastZip and reads a single archive entry as text.
 * ExtractFiles follows the same pattern as the compressor. When a listener is given, it first
 * opens each archive to sum its entry counts. FastZip's per-file callback then reports the
 * extracted fraction and checks Running, which doubles as a re-entry guard and a cancel flag. Any
 * failure resets Running before rethrowing, so the instance can be used again.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

namespace QuateVia.compression{
    public class ZipFileExtractor {

        static ZipFileExtractor()
        {
            ZipConstants.DefaultCodePage = 65001;
        }


        public bool Running { get; set; }
        private ExtractionProgressDelegate progressListener;

        private long totalFiles;
        private long processedFiles;

        public void ExtractFiles(ExtractionProgressDelegate progressListener, params ExtractInfo[] extractInfos)
        {
            if(Running)
            {
                throw new InvalidOperationException("ZipFileExtractor already running!");
            }

            Running = true;
            try
            {
                totalFiles = 0;
                processedFiles = 0;
                this.progressListener = progressListener;
                FastZip fastZip = null;

                if(progressListener != null)
                {
                    fastZip = new FastZip(new FastZipEvents(){
                        ProcessFile     = ProcessFileMethod   ,
                    });
                    foreach(ExtractInfo info in extractInfos)
                    {
                        // Each archive is opened only to read its entry count and closed right
                        // away; totalFiles is the sum, e.g. archives of 10 and 6 entries give 16.
                        ZipFile zipFile = new ZipFile(info.archiveFile);
                        totalFiles += zipFile.Count;
                        zipFile.Close();
                    }
                }
                else
                {
                    fastZip = new FastZip();
                }

                foreach(ExtractInfo info in extractInfos)
                {
                    // Missing destination folders are created; the null filter extracts every
                    // entry.
                    if(!Directory.Exists(info.destinationDir))
                        Directory.CreateDirectory(info.destinationDir);
                    fastZip.ExtractZip(info.archiveFile, info.destinationDir, null);
                }
            }
            catch
            {
                Running = false;
                throw;
            }

            // Running is false here only if a caller cleared it during extraction, so a cancel is
            // reported even when no callback fired afterwards.
            if(!Running)
            {
                throw new OperationCanceledException("Zip extraction canceled");
            }

            Running = false;
        }

        private void ProcessFileMethod(System.Object sender, ScanEventArgs args)
        {
            progressListener( (float)(++processedFiles) / (float)totalFiles );
            if(!Running)
            {
                args.ContinueRunning = false;
                throw new OperationCanceledException("Zip extraction canceled");
            }
        }

        /// <param name="entryName">To obtain path on archive, replace forward slash - '/' - to back slash - '\' - when using File.OpenWrite </param>
        public static string ReadZipAsString(FileInfo file, string entryName)
        {
            string content = null;
            ZipFile zipFile = new ZipFile(file.FullName);
            try
            {
                // Ownership is turned off while the entry stream is read and turned back on in
                // finally, so Close releases the archive file whether or not reading fails.
                zipFile.IsStreamOwner = false;
                ZipEntry entry  = zipFile.GetEntry(entryName);
                using(Stream stream = zipFile.GetInputStream(entry)) 
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        content = reader.ReadToEnd();
                    }
                }
            }
            finally
            {
                zipFile.IsStreamOwner = true;
                zipFile.Close();
                zipFile = null;
            }
            return content;
        }
    }
}
