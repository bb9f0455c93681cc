/*
 * Builds zip archives from one or more source folders per archive, with optional fractional
 * progress reporting and cancellation, plus static helpers that write one in-memory entry to a new
 * zip. CompressFiles first resolves each destination to a full path and creates its parent folder.
 * If a listener is given, it then counts the files under every source folder. The first folder of
 * each archive is written with FastZip, and the later folders are appended through ZipFile
 * updates. The Running flag is shared state: clearing it while a run is active makes the next
 * progress callback, or the final check, throw OperationCanceledException.
 */
using System;
using System.IO;
using QuateVia.files;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using ProcessFileHandler = ICSharpCode.SharpZipLib.Core.ProcessFileHandler;

namespace QuateVia.compression{
    public class ZipFileCreator {
        
        static ZipFileCreator()
        {
            // Sets the library-wide default code page for entry names once for the whole type,
            // before any instance is used.
            ZipConstants.DefaultCodePage = 65001;
        }

        /// <summary>
        /// Set to true when a run starts and back to false only on success; setting it to false
        /// from outside requests cancellation.
        /// </summary>
        public bool Running { get; set; }

        /// <summary>
        /// These counters are filled and advanced only when a progress listener was supplied.
        /// </summary>
        private int processedFiles;
        private int totalFiles;

        private ArchivingProgressDelegate progressListener;

        /// <summary>
        /// Compress the given directories and all their files
        /// </summary>
        /// <param name="progressMethod">Progress listener</param>
        /// <param name="archives">Source folders ('|' separated) and destination archive of each archive</param>
        /// <returns>The result of the operation</returns>
        public ProcessDoneResult CompressFiles(ArchivingProgressDelegate progressMethod, params ArchiveInfo[] archives)
        {
            // A call made while another run is active is rejected rather than sharing the counters
            // and listener.
            if(Running)
            {
                throw new InvalidOperationException("ZipFileCreator already running!");
            }

            Running = true;
            progressListener = progressMethod;
            FastZip fastZip = null;

            // Ensure directory exist, and refresh directory absolute paths
            for(int i=0; i < archives.Length; i++)
            {
                ArchiveInfo archive = archives[i];
                FileInfo destinationZip = new FileInfo(ResourceListHelper.NormalizeDirectory(archive.destinationArchivePath));
                DirectoryInfo destinationDir = destinationZip.Directory;
                if(!destinationDir.Exists)
                {
                    destinationDir.Create();
                    destinationDir.Refresh();
                }
                // The full path is written back into the array so the compression loop below uses
                // the resolved location.
                archive.destinationArchivePath = destinationZip.FullName;
                archives[i] = archive;
            }

            // Totals are computed up front so each file can be reported as a fraction; for
            // example, folders "a|b" holding 3 and 2 files give 5, so each callback adds 0.2.
            if(progressListener != null)
            {
                // Calculate total files count
                processedFiles = 0;
                totalFiles     = 0;
                for (int i=0; i < archives.Length; i++)
                {
                    ArchiveInfo archive = archives[i];
                    string[] paths = archive.sourceFolderPaths.Split('|');
                    foreach(string path in paths)
                    {
                        totalFiles += FolderContentsCount(path);
                    }
                }

                fastZip = new FastZip(new FastZipEvents()
                {
                    ProcessFile      = ProcessFileMethod
                });
            }
            else 
            {
                fastZip = new FastZip();
            }


            for(int i=0; i < archives.Length; i++)
            {
                ArchiveInfo archive = archives[i];
                string[] paths = archive.sourceFolderPaths.Split('|');
                foreach(string path in paths)
                {
                    DirectoryInfo sourceFile = new DirectoryInfo(path);

                    if (!sourceFile.Exists)
                    {
                        throw new IOException("Invalid folder " + path);
                    }

                    // Only files are archived; empty folders produce no entries.
                    fastZip.CreateEmptyDirectories = false;
                    try
                    {
                        if (path == paths[0])
                        {
                            // Recurses with no filter, so every file under the first folder is
                            // included; any existing archive at the destination is replaced.
                            fastZip.CreateZip(archive.destinationArchivePath, sourceFile.FullName, true, null);
                        }
                        else
                        {
                            // The following folders are added to the archive that the first one created
                            using (ZipFile zipFile = new ZipFile(archive.destinationArchivePath))
                            {
                                // Entry names are made relative to this folder, so appended files
                                // sit at the archive root like those from the first folder.
                                zipFile.NameTransform = new ZipNameTransform(sourceFile.FullName);
                                zipFile.BeginUpdate();
                                foreach (string file in Directory.GetFiles(sourceFile.FullName, "*", SearchOption.AllDirectories))
                                {
                                    zipFile.Add(file);
                                    if (progressListener != null)
                                    {
                                        // ZipFile.Add raises no FastZip events, so progress for
                                        // appended files is reported by hand.
                                        ProcessFileMethod(this, new ScanEventArgs(file));
                                    }
                                }
                                // Nothing is written to the archive until the batch of additions
                                // is committed.
                                zipFile.CommitUpdate();
                            }
                        }
                    }catch(Exception e)
                    {
                        Debug.LogError("ZipFileCreator.CompressFiles - error compressing " + archive.destinationArchivePath + " to " + sourceFile.FullName);
                        throw e;
                    }
                }
                                  
            }

            // This catches cancellation when no listener is set, since no callback would have
            // checked the flag.
            if(!Running)
            {
                throw new OperationCanceledException("Zip creation canceled");
            }

            Running = false;
            return ProcessDoneResult.OK;
        }
            
        private void ProcessFileMethod(System.Object sender, ScanEventArgs args)
        {
            // The counter is incremented before dividing; the 3rd of 5 files reports 0.6.
            progressListener( (float)(++processedFiles) / (float)totalFiles );
            if(!Running)
            {
                // Stops FastZip's scan and then aborts the whole CompressFiles call through the
                // exception.
                args.ContinueRunning = false;
                throw new OperationCanceledException("Zip creation canceled");
            }
        }

        /// <summary>
        /// Counts files recursively; folders themselves add nothing to the total.
        /// </summary>
        private int FolderContentsCount(string path)
        {
            int count = Directory.GetFiles(path).Length;
            var directories = Directory.GetDirectories(path);
            foreach(string dir in directories)
            {
                count += FolderContentsCount(dir);
            }
            return count;
        }

        #region STATIC METHODS

        public static void CreateZip(FileInfo zipFile, string text, string fileName)
        {
            // The text is stored as UTF-8 bytes.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            CreateZip(zipFile, bytes, fileName);
        }

        public static void CreateZip(FileInfo zipFile, byte[] bytes, string fileName)
        {
            DirectoryInfo destinationDir = zipFile.Directory;


            if (!destinationDir.Exists)
            {
                destinationDir.Create();
            }

            try
            {
                using (MemoryStream inStream = new MemoryStream(bytes, 0, bytes.Length))
                {
                    using (FileStream outStream = new FileStream(zipFile.FullName, FileMode.Create))
                    {
                        using (ZipOutputStream zipStream = new ZipOutputStream(outStream))
                        {
                            // Uses the highest compression level for the single entry.
                            zipStream.SetLevel(9);
                            var newEntry = new ZipEntry(fileName) { DateTime = DateTime.Now };
                            zipStream.PutNextEntry(newEntry);
                            StreamUtils.Copy(inStream, zipStream, new byte[4096]); // 4096 is copy buffer size
                            zipStream.CloseEntry();
                            // Stops disposal of the zip stream from closing outStream; the
                            // enclosing using block closes the file instead.
                            zipStream.IsStreamOwner = false;
                        }
                    }
                }

                // Updates the cached FileInfo so callers see the new file's existence and size.
                zipFile.Refresh();
            }
            catch (IOException ioE)
            {
                // Only IOException is handled here and passed to the disk-full check; other
                // exceptions propagate.
                FileOperations.CheckDiskFullException(ioE);
            }

        }
        #endregion


    }
}
