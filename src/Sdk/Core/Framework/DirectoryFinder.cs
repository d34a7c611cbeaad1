/*
 * Resolves the folders the application reads from and writes to, starting from two roots. The
 * install directory is the parent of the application base and holds read-only "static" content. A
 * per-user local application data folder holds writable "dynamic" content. The base comes from an
 * AppBase setting, the current directory or the app domain base, and is cached on first use.
 * Static getters only combine and normalise paths, while dynamic and common-data getters also
 * create the folders they return. Each getter has a no-argument form that passes null, so the
 * optional "append" segment is added only when a caller supplies it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Communication;


namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// DirectoryFinder helps finds common directories in process-local relative paths.
    /// The DirectoryFinder will look up directories based on the AppBase configuration,
    /// IXVEVO's default install structure, or the current executing path to calculate the
    /// desired path.
    /// </summary>
    public static class DirectoryFinder
    {
        // Directory names listed under base product directory.
        private const string CONFIG_DIRECTORY_PATH  = "config";
        private const string PLUGINS_DIRECTORY_PATH = "plugins";
        private const string TRACING_DIRECTORY_PATH = "tracing";
        private const string VIEWS_DIRECTORY_PATH   = "views";

        // Directory names listed under user's common data directory
        private const string DATA_DIRECTORY_NAME = @"IXVEVO\EAP";
        /// <summary>
        /// Subfolder below the data folder; the dynamic root becomes
        /// &lt;LocalApplicationData&gt;\&lt;data folder&gt;\Discovery.
        /// </summary>
        private const string DISCOVERY_FOLDER_NAME = "Discovery";

        /// <summary>
        /// Cached dynamic root, filled once under syncRoot by GetApplicationDataDirectory() and
        /// never reset afterwards.
        /// </summary>
        private static String appDataDirectory    = null;
        /// <summary>
        /// Lock object used only by the one-time initialisation of appDataDirectory.
        /// </summary>
        private static object syncRoot            = new Object( );
        /// <summary>
        /// Cached application base; stays null until BaseDirectory is first read or assigned.
        /// </summary>
        private static String baseDirectory       = null;

        /// <summary>
        /// Gets the base directory where the application directory is located.
        /// </summary>
        public static String BaseDirectory
        {
            // Computed by GetAppBase on the first read and reused afterwards; a value assigned
            // earlier is kept and never recomputed.
            get
            {
                if( baseDirectory == null )
                {
                    baseDirectory = GetAppBase();
                }

                return baseDirectory;
            }
            set
            {
                // Normalised to an absolute path, so a relative value resolves against the working
                // directory at the moment of assignment; Path.GetFullPath throws on a null or
                // empty value.
                baseDirectory = Path.GetFullPath( value );
            }
        }

        /// <summary>
        /// Returns the install directory by looking one folder up from the AppBase directory
        /// assuming the following structure:
        /// 
        /// [install-dir]
        ///   +- [app-dir]
        ///   |   +- bin
        ///   |       +- App1.exe
        ///   |   +- System/App1.dll
        ///   |   +- plugins
        ///   |       +- Plugin1.dll
        ///   |   +- views
        ///   |       +- View1.xml
        ///   +- [app-dir]
        ///       +- bin
        ///           +- App2.exe
        ///       +- System/App2.dll
        ///       +- plugins
        ///           +- Plugin2.dll
        ///       +- views
        ///           +- View2.xml
        /// </summary>
        /// <returns></returns>
        static public String GetInstallDirectory()
        {
            return GetInstallDirectory(null);
        }

        /// <summary>
        /// Returns the install directory by looking one folder up from the AppBase directory
        /// then appending the provided directory name.  See method GetInstallDirectory() for
        /// more directory structure details.
        /// </summary>
        /// <param name="append">directory to append</param>
        /// <returns></returns>
        static public String GetInstallDirectory(String append)
        {
            // The install directory is the parent of the base; for example, a base of
            // C:\Prog\App\bin gives C:\Prog\App.
            DirectoryInfo process = new DirectoryInfo(BaseDirectory).Parent;
            // Only a drive or share root has no parent, so a base at root level cannot yield an
            // install directory.
            if( process == null )
            {
                // path is at root level
                throw new InvalidOperationException( String.Format( "GetInstallDirectory() - Expected DirectoryFinder.GetAppBase to return a directory with a Parent directory.  Returned: {0}", BaseDirectory ) );
            }

            String path = process.FullName;
            
            // Null and empty are both ignored here, so the install directory itself is returned.
            if (!String.IsNullOrEmpty(append))
            {
                // Path.Combine returns the second argument when it is rooted, so an absolute
                // append replaces the install path; GetFullPath also collapses ".." segments.
                path = Path.GetFullPath(Path.Combine(path, append));
            }

            return path;
        }

        /// <summary>
        /// Returns the Binary directory calculated by appending "bin" to the 
        /// installation directory
        /// </summary>
        /// <returns>Directory containing executables</returns>
        static public String GetBinDirectory()
        {
            return GetBinDirectory(null);
        }

        /// <summary>
        /// Returns the Binary directory calculated by appending "bin" to the 
        /// installation directory
        /// </summary>
        /// <param name="append">directory to append</param>
        /// <returns>Directory containing executables</returns>
        static public String GetBinDirectory(String append)
        {
            // With a base of C:\Prog\App\bin this resolves to C:\Prog\App\bin again, which is the
            // base itself in the standard layout.
            String path = GetInstallDirectory(BIN_DIRECTORY_PATH);

            // Only null is skipped; an empty string goes through Path.Combine, which returns the
            // path unchanged.
            if (append != null)
            {
                path = Path.GetFullPath(Path.Combine(path, append));
            }

            return path;
        }

        /// <summary>
        /// Returns the application data directory.
        /// </summary>
        /// <returns>Application data directory</returns>
        static public String GetDynamicBaseDirectory()
        {
            return GetDynamicBaseDirectory(null);
        }

        /// <summary>
        /// Returns the application data directory, then appends the given name.
        /// </summary>
        /// <param name="append">directory to append</param>
        /// <returns>Application data directory</returns>
        static public String GetDynamicBaseDirectory(String append)
        {
            // Passes no subfolder, so the dynamic root, or root plus append, is created as
            // described in GetApplicationDataDirectory(String, String).
            return GetApplicationDataDirectory (null, append);
        }

        /// <summary>
        /// The static base is the install directory itself; nothing is created on disk.
        /// </summary>
        static public String GetStaticBaseDirectory()
        {
            return GetStaticBaseDirectory(null);
        }

        static public String GetStaticBaseDirectory(String append)
        {
            return GetDirectory(null, append);
        }

        /// <summary>
        /// Returns the directory that will be used to contain configuration files for an application
        /// This directory will be in the application data directory in a 
        /// folder titled "config"
        /// </summary>
        /// <returns>Directory containing shared configuration files</returns>
        static public String GetDynamicConfigDirectory()
        {
            return GetDynamicConfigDirectory(null);
        }

        /// <summary>
        /// Returns the directory that will be used to contain configuration files for an application
        /// This directory will be in the parent of the application data directory in a 
        /// folder titled "config"
        /// </summary>
        /// <returns>Directory containing shared configuration files</returns>
        static public String GetDynamicConfigDirectoryMerlin()
        {
            return GetDynamicConfigDirectoryMerlin(null);
        }
        
        /// <summary>
        /// Returns the directory that will be used to contain configuration files for an application
        /// This directory will be in the application data directory in a 
        /// folder titled "config"
        /// </summary>
        /// <returns>Directory containing shared configuration files</returns>
        static public String GetDynamicConfigDirectory(String append)
        {
            // Yields <dynamic root>\config and creates it, or with an append creates only the
            // parent of the appended path.
            String path = GetApplicationDataDirectory(CONFIG_DIRECTORY_PATH, append);
           
            return path;
        }

        static public String GetDynamicConfigDirectoryMerlin(String append)
        {
            // This config folder sits beside the dynamic root rather than inside it: the parent of
            // ...\Discovery is the data folder, so the result is <LocalApplicationData>\<data
            // folder>\config.
            String path = GetApplicationDataDirectory();
            DirectoryInfo parent = Directory.GetParent(path);
            // Reached only when the dynamic root is a drive root.
            if (parent == null)
            {
                // path is at root level
                throw new InvalidOperationException("GetDynamicConfigDirectoryMerlin() - DirectoryFinder.GetApplicationDataDirectory returned a path without a parent directoy.  Parent directory was expected");
            }
            path = parent.FullName;
            // Unlike the other dynamic getters, this path is only built and never created.
            path = Path.GetFullPath(Path.Combine(path, CONFIG_DIRECTORY_PATH));

            if (append != null)
            {
                path = Path.GetFullPath(Path.Combine(path, append));
            }

            return path;
        }

        /// <summary>
        /// Returns the directory used to contain runtime log files for the product.
        /// Returns <ApplicationDataDirectory>\tracing
        /// </summary>
        /// <returns><ApplicationDataDirectory>\tracing</returns>
        static public String GetTracingDirectory()
        {
            // Creates <dynamic root>\tracing if it is missing.
            String path = GetApplicationDataDirectory(TRACING_DIRECTORY_PATH, null);
            
            return path;
        }

        /// <summary>
        /// Returns the directory used to contain runtime log files for the product.
        /// Returns <ApplicationDataDirectory>\tracing
        /// </summary>
        /// <param name="append">directory to append</param>
        /// <returns><ApplicationDataDirectory>\tracing</returns>
        static public String GetTracingDirectory(String append )
        {
            // With an append, only the parent of the result is ensured, so
            // GetTracingDirectory("run.log") creates ...\tracing and returns ...\tracing\run.log.
            String path = GetApplicationDataDirectory(TRACING_DIRECTORY_PATH, append );

            return path;
        }

        /// <summary>
        /// Returns the static config directory.  This directory will not download 
        /// configuration packages and is read only for the host SDK.  Returns \\config.
        /// </summary>
        /// <returns><StaticRoot>\config</returns>
        static public String GetStaticConfigDirectory()
        {
            return GetStaticConfigDirectory(null);
        }

        /// <summary>
        /// Returns the static config directory.  This directory will not download 
        /// configuration packages and is read only for the host SDK.  Returns \\config.
        /// </summary>
        /// <param name="append">Directory to append</param>
        /// <returns><StaticRoot>\config</returns>
        static public String GetStaticConfigDirectory(String append)
        {
            // Read-only counterpart of GetDynamicConfigDirectory: <install>\config, never created.
            return GetDirectory(CONFIG_DIRECTORY_PATH, append);
        }

        static public String GetStaticAppConfigDirectory()
        {
            // Adds a subfolder named after WjpApplication.AppID, giving <install>\config\<AppID>;
            // when AppID is null or empty the result is just <install>\config.
            return GetDirectory(CONFIG_DIRECTORY_PATH, WjpApplication.AppID);  
        }

        static public String GetStaticAppConfigDirectory( String append )
        {
            // Unlike the other append overloads, this uses Path.Combine alone and does not
            // normalise the result with GetFullPath.
            return Path.Combine( GetStaticAppConfigDirectory(), append );
        }

        /// <summary>
        /// Returns the plugins directory located under the application data directory.
        /// </summary>
        /// <returns><ApplicationDataDirectory>\plugins</returns>
        static public String GetDynamicPluginDirectory()
        {
            return GetDynamicPluginDirectory(null);
        }

        /// <summary>
        /// Returns the plugins directory located under the application data directory.
        /// </summary>
        /// <param name="append">directory to append</param>
        /// <returns><ApplicationDataDirectory>\plugins</returns>
        static public String GetDynamicPluginDirectory(String append)
        {
            // Yields <dynamic root>\plugins and creates it, or creates the parent of the appended
            // path.
            return GetApplicationDataDirectory(PLUGINS_DIRECTORY_PATH, append);
        }

        static public String GetStaticPluginDirectory()
        {
            return GetStaticPluginDirectory(null);
        }
        
        static public String GetStaticPluginDirectory(String append)
        {
            // Gives <install>\plugins plus the optional append, without touching the disk.
            return GetDirectory(PLUGINS_DIRECTORY_PATH, append);
        }

        /// <summary>
        /// Returns the views directory located under the application data directory.
        /// </summary>
        /// <returns><ApplicationDataDirectory>\views</returns>
        static public String GetDynamicViewDirectory()
        {
            return GetDynamicViewDirectory(null);
        }

        /// <summary>
        /// Returns the views directory located under the application data directory.
        /// </summary>
        /// <param name="append">Directory name to append</param>
        /// <returns><ApplicationDataDirectory>\views</returns>
        static public String GetDynamicViewDirectory(String append)
        {
            // Yields <dynamic root>\views and creates it, or creates the parent of the appended
            // path.
            return GetApplicationDataDirectory(VIEWS_DIRECTORY_PATH, append);
        }


        /// <summary>
        /// Folder under the install directory used by GetBinDirectory.
        /// </summary>
        private const String BIN_DIRECTORY_PATH = "bin";


        /// <summary>
        /// Sets up and returns the common application directory.  It corresponds to the
        /// CommonApplicationData/IXVEVO/EAP special folder.
        /// </summary>
        /// <returns>the full path to the common applications directory.</returns>
        static public String GetCommonApplicationDirectory()
        {
            return GetCommonApplicationDirectory(null);
        }

        /// <summary>
        /// Sets up and returns the common application directory.  It corresponds to the
        /// CommonApplicationData/IXVEVO/EAP special folder.
        /// </summary>
        /// <param name="append">directory to append</param>
        /// <returns>the full path to the common applications directory.</returns>
        static public String GetCommonApplicationDirectory(String append)
        {
            // The shared data folder is created first, so the returned base always exists before
            // any append is handled.
            String path = SetupWJACommonAppsDir();

            // Unlike GetApplicationDataDirectory, the appended path itself is created, not just
            // its parent.
            if (!String.IsNullOrEmpty(append))
            {
                path = Path.GetFullPath(Path.Combine(path, append));
                if (!Directory.Exists(path))
                {
                    EnsureDirectoryExists(path);
                }
            }

            return path;
        }

        /// <summary>
        /// Returns the path to the common applications directory, creating it if needed.
        /// It corresponds to the CommonApplicationData/IXVEVO/EAP special folder.
        /// </summary>
        /// <returns>the full path to the common applications directory</returns>
        private static String SetupWJACommonAppsDir()
        {
            // Machine-wide data folder, shared by all users, as opposed to the per-user root used
            // for dynamic content.
            String path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path = Path.GetFullPath(Path.Combine(path, DATA_DIRECTORY_NAME));

            if (!Directory.Exists(path))
            {
                EnsureDirectoryExists(path);
            }

            return path;
        }

        /// <summary>
        /// Returns the directory located under the install directory 
        /// named "views".
        /// </summary>
        /// <returns></returns>
        static public String GetStaticViewDirectory()
        {
            return GetStaticViewDirectory(null);
        }

        /// <summary>
        /// Returns the directory located under the install directory 
        /// named "views" then appending the given name.
        /// </summary>
        /// <param name="append">directory to append</param>
        /// <returns></returns>
        static public String GetStaticViewDirectory(String append)
        {
            // Gives <install>\views plus the optional append, without touching the disk.
            return GetDirectory(VIEWS_DIRECTORY_PATH, append);
        }

        /// <summary>
        /// Simplistic search that given a source directory path, recursively looks for/returns all files where the file name
        /// matches the name pattern (including wildcards). The search may optionally specify that a "found" match must be contained
        /// within a particular subdirectory.
        /// "inDir" is used to filter out interim directories between 'dir' and the found file's directory.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="fileNamePattern"></param>
        /// <param name="inDir">directory where found match must be contained</param>
        /// <returns></returns>
        static public List<String> FindFiles(string dir, String fileNamePattern, string inDir)
        {
            // Walks the tree depth-first: files of the current folder come first, then each
            // subfolder's results in the order Directory.GetDirectories returns them.
            List<String> rtn = new List<String>();

            // Files of this folder are taken only when inDir is null or the lowercased path
            // contains inDir wrapped in separators; subfolders are searched either way. For
            // example, with inDir "views", C:\a\views\x\ contains "\views\" and its files are
            // included.
            if (inDir == null || (dir + Path.DirectorySeparatorChar).ToLower().IndexOf(Path.DirectorySeparatorChar + inDir.ToLower() + Path.DirectorySeparatorChar) != -1)
            {
                
                // Only this folder's own files are matched here, using the wildcard rules of
                // Directory.GetFiles; deeper levels come from the recursion below.
                String[] files = Directory.GetFiles(dir, fileNamePattern);
                foreach (String file in files)
                {
                    rtn.Add(file);
                }
            }

            String[] dirs = Directory.GetDirectories(dir);
            foreach (String d in dirs)
            {
                // The trailing separator lets a folder whose last segment equals inDir match the
                // "\inDir\" test for its own files.
                List<String> childFiles = FindFiles( d + Path.DirectorySeparatorChar, fileNamePattern, inDir );
                foreach (String f in childFiles)
                {
                    rtn.Add(f);
                }
            }

            return rtn;


        }



        /// <summary>
        /// Read-only path builder: install directory, then the optional subfolder, then the
        /// optional append, each skipped when null or empty.
        /// </summary>
        static private String GetDirectory(String directory, String append)
        {
            String path = GetInstallDirectory();

            if (!String.IsNullOrEmpty(directory))
            {
                path = Path.GetFullPath(Path.Combine(path, directory));
            }

            if (!String.IsNullOrEmpty(append))
            {
                path = Path.GetFullPath(Path.Combine(path, append));   
            }

            return path;
        }
        
        static private String GetApplicationDataDirectory()
        {
            // Double-checked lock: the outer test avoids locking once the value is cached, and the
            // inner test stops a second thread from rebuilding it.
            if( appDataDirectory == null )
            {
                lock( syncRoot )
                {
                    if( appDataDirectory == null )
                    {
                        String path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        // Falls back to the machine-wide data folder when the per-user folder is
                        // unavailable, which GetFolderPath reports as an empty string.
                        if ( String.IsNullOrEmpty( path ) )
                        {
                            path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        }
                        path = Path.GetFullPath(Path.Combine(path, DATA_DIRECTORY_NAME));

                        // The root is <data base>\<data folder>\Discovery.
                        appDataDirectory = Path.Combine(path, DISCOVERY_FOLDER_NAME);

                        if( ! Directory.Exists( appDataDirectory ) )
                        {
                            EnsureDirectoryExists( appDataDirectory );
                        }
                    }
                }
            }
            
            return appDataDirectory;
        }

        /// <summary>
        /// Shared worker for the dynamic getters: root, then the optional subfolder, then the
        /// optional append.
        /// </summary>
        static private String GetApplicationDataDirectory(String directory, String append)
        {            
            String path = GetApplicationDataDirectory();

            if (!String.IsNullOrEmpty(directory))
            {
                path = Path.GetFullPath(Path.Combine(path, directory));
            }

            // Without an append, the folder itself is ensured. With an append, only its parent is
            // ensured, so the append may name a file whose creation is left to the caller.
            if( append == null )
            {
                EnsureDirectoryExists( path );
            }
            else
            {
                path = Path.GetFullPath(Path.Combine(path, append));
                EnsureDirectoryExists( Path.GetDirectoryName(path) );
            }
            
            return path;
        }

        /// <summary>
        /// Checks if a path exits and create it if it doesn't.
        /// </summary>
        /// <param name="path">to check.</param>
        /// <exception cref="CoreFrameworkException">when the path does not exist after the creation.</exception>
        private static void EnsureDirectoryExists(String path)
        {
            // Directory.CreateDirectory also creates missing parents. The second check turns a
            // folder that still cannot be seen into a CoreFrameworkException with a permissions
            // hint.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
 
                if (!Directory.Exists(path))
                {
                    throw new CoreFrameworkException("EnsureDirectoryExists() - Unable to access directory: " + path + ". This may be due to the access permissions on this directory or its parent directory.");
                }
            }
        }

        /// <summary>
        /// This method will attempt to find an appropriate base path for the content directories
        /// available within a product.
        /// This is accomplish by first checking for the presence of an AppBase setting in the app.config file.
        /// If no usable value is found, the base directory of the current application domain is used.  
        /// Note that it is best to set the AppBase in your app.config.
        /// </summary>
        /// <returns>Root installation path</returns>
        static private String GetAppBase()
        {
            // Reads the AppBase entry from the application configuration file; a missing key gives
            // null, which takes the final fallback.
            String appBase = ConfigurationManager.AppSettings["AppBase"];

            String path;

            if (!String.IsNullOrEmpty(appBase))
            {
                // The literal "${CWD}" selects the working directory as it is on the first call;
                // the result is then cached by BaseDirectory.
                if (appBase.Equals("${CWD}"))
                {
                    path = new DirectoryInfo(Directory.GetCurrentDirectory()).FullName;
                }
                else if (Directory.Exists(appBase))
                {
                    path = new DirectoryInfo(appBase).FullName;
                }
                else
                {
                    // A configured folder that does not exist falls back silently to the app
                    // domain base rather than failing.
                    path = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
            else
            {
                path = AppDomain.CurrentDomain.BaseDirectory;
            }

            return path;
        }
    }
}
