/*
 * Stores, lists, reads and deletes files under a fixed layout: the dynamic config directory, then
 * a folder named after the FileType (FileStore in every call here), then a caller-given
 * subdirectory. Each public IFileStore method builds a private FVInfo describing that path and
 * hands it to a private helper. FVInfo keeps only the last path component of any filename, so the
 * directory part of a filename is ignored. Nothing is cached, and every call goes to the file
 * system.
 */
using System;
using System.IO;
using System.Collections.Generic;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    /// <summary>
    /// FileVault is a common FileStore used by the Upgrade Service, Packaging Service and Firmware Service.
    /// </summary>
    public class FileVault : IFileStore
    {
        /// <summary>
        /// Buffer size in bytes that CopyFile reads and writes on each pass.
        /// </summary>
        private int fileChunk = 1024;

        #region IFileStore Members
        /// <summary>
        /// List all files within subDir.
        /// </summary>
        /// <param name="subDir">Sub-directory to list files.</param>
        /// <returns></returns>
        public ICollection<string> ListFiles(string subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir);
            return ListFiles(fvInfo);
        }

        /// <summary>
        /// Adds the filestream to the specified directory as the given filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="file"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
        public bool AddFile(string filename, FileStream file, string directory)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, directory, filename);
            return AddFile(fvInfo, file);
        }

        /// <summary>
        /// Returns the path whether or not the directory exists.
        /// </summary>
        public string GetFileStoreDir(string subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir);
            return fvInfo.FullDirectory;
        }

        /// <summary>
        /// Deletes all files within subDir.
        /// </summary>
        /// <param name="subDir"></param>
        public void Cleanup(string subDir)
        {
            // Deletes only the files directly inside the subdirectory; nested folders and the
            // directory itself remain. A missing directory gives an empty list, so nothing is
            // deleted.
            FVInfo dirInfo = new FVInfo(FileType.FileStore, subDir);
            ICollection<string> files = ListFiles(dirInfo);
            foreach (string str in files)
            {
                FVInfo fileInfo = new FVInfo(FileType.FileStore, subDir, str);
                File.Delete(fileInfo.FullFilePath);
            }

        }

        /// <summary>
        /// Returns a FileStream of the specified file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="subDir"></param>
        /// <returns></returns>
        public FileStream ReadFile(string filename, string subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);
            // FileMode.Open throws if the file is absent. The stream allows other readers, and the
            // caller must dispose it.
            return File.Open(fvInfo.FullFilePath,
                             FileMode.Open,
                             FileAccess.Read,
                             FileShare.Read);
        }

        /// <summary>
        /// Deletes the filename from the FileStore.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="subDir"></param>
        public void DeleteFile(string filename, string subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);
            DeleteFile(fvInfo);
        }

        ///<summary>
        /// Returns a flag indicating whether a file exists within the file store.
        ///</summary>
        ///<param name="filename"></param>
        ///<param name="subDir"></param>
        ///<returns></returns>
        public bool FileExists(string filename, string subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);
            return CheckFile(fvInfo);
        }

        ///<summary>
        /// Returns the full file path to the filename
        ///</summary>
        ///<param name="filename"></param>
        ///<param name="subDir"></param>
        ///<returns></returns>
        public string GetFullFilename(string filename, string subDir)
        {
            FVInfo fvInfo = new FVInfo(FileType.FileStore, subDir, filename);
            string returnedFile = null;
            // The result stays null, rather than a path, when the file does not exist.
            if (CheckFile(fvInfo))
            {
                returnedFile = fvInfo.FullFilePath;
            }
            return returnedFile;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Never overwrites: returns false when the target already exists. Otherwise it creates any
        /// missing directories, copies the stream into a new file and returns true.
        /// </summary>
        private bool AddFile(FVInfo fvInfo, FileStream file)
        {
            if (CheckFile(fvInfo))
            {
                //File already exists.
                return false;
            }
            
            if (!Directory.Exists(fvInfo.FullDirectory))
            {
                Directory.CreateDirectory(fvInfo.FullDirectory);
            }

            // The using block closes the new file even if the copy throws. The input stream is
            // left open for the caller.
            using (FileStream outFile = File.Create(fvInfo.FullFilePath))
            {
                CopyFile(file, outFile);
            }
            
            return true;
        }

        /// <summary>
        /// Copies from the input's current position to its end, 1024 bytes at a time. The stream is
        /// not rewound, so a stream that has already been partly read copies only its remainder.
        /// The last pass writes zero bytes when Read returns 0.
        /// </summary>
        private void CopyFile(FileStream inFile, FileStream outFile)
        {
            byte[] bIn = new byte[fileChunk];
            int nLen = 0;

            do
            {
                nLen = inFile.Read(bIn, 0, bIn.Length);
                outFile.Write(bIn, 0, nLen);
            }
            while (nLen > 0);
        }

        private bool CheckFile(FVInfo fvInfo)
        {
            if (File.Exists(fvInfo.FullFilePath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the file is missing, unlike Cleanup, which calls File.Delete directly
        /// on the listed names.
        /// </summary>
        private void DeleteFile(FVInfo fvInfo)
        {
            if (CheckFile(fvInfo))
            {
                File.Delete(fvInfo.FullFilePath);
            }
            
        }

        /// <summary>
        /// Returns bare file names without directories, in the order Directory.GetFiles gives them.
        /// </summary>
        private ICollection<string> ListFiles(FVInfo fvInfo)
        {
            List<string> lstFiles = new List<string>();
            if (Directory.Exists(fvInfo.FullDirectory))
            {
                foreach (string filename in Directory.GetFiles(fvInfo.FullDirectory))
                {
                    lstFiles.Add(Path.GetFileName(filename));
                }
            }

            return lstFiles;
        }

        /// <summary>
        /// Builds the path for one store location. The parameterless constructor fixes the base
        /// directory, and the other constructors add the subdirectory and the filename.
        /// </summary>
        private class FVInfo
        {
            private FileType fType;
            private string subDir;
            private string dir;
            private string filename;
            public FVInfo()
            {
                dir = DirectoryFinder.GetDynamicConfigDirectory();
                fType = FileType.FileStore;
            }

            public FVInfo(FileType fType, string subDir) : this()
            {
                this.fType = fType;
                this.subDir = subDir;
            }

            public FVInfo(FileType fType, string subDir, string filename) : this(fType, subDir)
            {
                this.Filename = filename;
            }

            public string Filename
            {
                set
                {
                    // Path.GetFileName strips any directory part, e.g. "a\b\fw.bin" becomes
                    // "fw.bin". It returns null only for a null value, and an empty string for a
                    // value that ends in a separator.
                    string str = Path.GetFileName(value);
                    if (str == null)
                    {
                        throw new ArgumentNullException(value, "The filename did not include a valid file");
                    }
                    filename = str;
                }
            }

            public string FullDirectory
            {
                get 
                {
                    // TrimEnd removes trailing backslashes, so a subDir that ends in one yields
                    // the same path as one without it.
                    return Path.Combine(dir, Directory)
                               .TrimEnd('\\');
                }
            }

            public string Directory
            {
                get
                {
                    // Path.Combine throws ArgumentNullException when subDir is null.
                    return Path.Combine(fType.ToString(), subDir)
                                .TrimEnd('\\');
                }
            }

            public string FullFilePath
            {
                get 
                {
                    // A filename is required here. An FVInfo built with only a subdirectory, or
                    // one whose name was reduced to an empty string, throws.
                    if (String.IsNullOrEmpty(filename))
                    {
                        throw new ArgumentNullException("Filename cannot be null");
                    }
                    return Path.Combine(FullDirectory, filename);
                }
            }
        }
        #endregion


    }
}
