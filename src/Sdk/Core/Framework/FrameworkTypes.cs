using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// The hosting application; its id names the application's folder below the config folder.
    /// </summary>
    public static class WjpApplication
    {
        public static string AppID { get; set; }
    }

    /// <summary>
    /// State of a credential: unknown until it is tried.
    /// </summary>
    public enum CredentialState
    {
        Unknown,
        Worked,
        Failed,
        Prompt
    }

    /// <summary>
    /// Whom a credential belongs to. The code names no scope of its own.
    /// </summary>
    public enum CredentialScope
    {
    }

    /// <summary>
    /// Kind of a requested OID, which decides how its value is read and shown.
    /// </summary>
    public enum OidType
    {
        HP,
        Common,
        MultiVendor,
        MultiVendorHex
    }

    public enum FileType
    {
        FileStore
    }

    public interface IFileStore
    {
        ICollection<string> ListFiles(string subDir);
        bool AddFile(string filename, FileStream file, string directory);
        string GetFileStoreDir(string subDir);
        void Cleanup(string subDir);
        FileStream ReadFile(string filename, string subDir);
        void DeleteFile(string filename, string subDir);
        bool FileExists(string filename, string subDir);
        string GetFullFilename(string filename, string subDir);
    }

    public interface IThreadPool
    {
        string Name { get; }
        int NumWorkItemsRunning { get; }
        int NumWorkItemsInQueue { get; }
        bool WaitForAllItems();
        bool WaitForAllItems(int millisecondsTimeout);
        bool ShutDown(int millisecondsTimeout);
        void QueueUserWorkItem(WaitCallback callback);
        void QueueUserWorkItem(WaitCallback callback, object data);
    }

    public interface IConfigurable
    {
        bool HasEntries { get; }
        Hashtable GetConfiguration();
        ConfigurationItem GetConfigurationItem(string name);
        ConfigurationItem GetConfigurationItem(string name, string userId);
        void SetConfigurationItem(ConfigurationItem item);
        void RemoveConfigurationItem(string name, string userId);
        void UpdateConfigurationItems();
    }
}
