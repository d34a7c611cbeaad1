/*
 * Keeps one process-wide table of ConfigurationItem objects keyed by ConfigurationItem.Key and
 * mirrors it to one XML file, DiscoverySettings.config.xml, at the path DirectoryFinder gives for
 * dynamic config. The single instance loads on construction; if the file is missing it first moves
 * the Merlin-location file there, then tries copying a static default, and otherwise starts empty.
 * Each property element names a type, which is resolved among loaded assemblies or by the Neuron
 * suffix match, instantiated and filled from its XML. Reads work on the table under _syncRoot,
 * every set or remove rewrites the whole file through Flush, and both refuse to run while
 * _isLoaded is false after a property could not be read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Text;
using System.IO.IsolatedStorage;
using System.Configuration;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
        /// <summary>
        /// A class implemented as a singleton that manages access to storage
        /// of arbitrary serializable configuration objects.
        /// 
        /// Initial implementation only supports application scoped configuration
        /// items. There is no existing .Net implementation for userid scoped
        /// items.
        /// 
        /// Only .Net Framework native support is used.
        /// 
        /// Environment indepdendent paths are used
        /// </summary>
        public class ConfigurationHelper : MarshalByRefObject, IConfigurable
        {
                /// <summary>
                /// Appended to _pathToConfigurationXmlFile in the constructor, giving the base file
                /// name DiscoverySettings.config.xml that every path lookup uses.
                /// </summary>
                private const string DEFAULT_EXTENSION = ".config.xml";

                private const string _pathToConfigurationXmlFile = "DiscoverySettings";

                /// <summary>
                /// Namespace used in generated files
                /// </summary>
                private const string NS_URI = "www.printvendor.example/schemas/imaging/ipmc/config/2004/02/24";

                /// <summary>
                /// Standard prefix in generated files for configuration namespace
                /// </summary>
                private const string NS_PRE = "ipmc";

                /// <summary>
                /// Flag to track whether we've been
                /// loaded successfully yet
                /// </summary>
                private bool _isLoaded = false;

                /// <summary>
                /// Full path and filename to XML configuration file
                /// </summary>
                private string _filename;

                /// <summary>
                /// This is the singleton accessor
                /// </summary>
                public static ConfigurationHelper Instance 
                {
                        // Creation and the first Load run inside the _creationObject lock, so
                        // concurrent first callers share one instance; every later call still
                        // takes the lock.
                        get
                        {
                                lock(_creationObject)
                                {
                                        if(_instance==null) _instance = new ConfigurationHelper();
                                        return _instance;
                                }
                        }
                }

                /// <summary>
                /// Table holding the ConfigurationItems
                /// </summary>
                private System.Collections.Hashtable _propertiesTable = new Hashtable();

                /// <summary>
                /// Singleton constructor.
                /// </summary>
                private ConfigurationHelper()
                {
                        // Only the base name is fixed here; Load turns it into a full path each
                        // time it runs past its early return, so _filename stays null until then.
                        _baseFilename = _pathToConfigurationXmlFile + DEFAULT_EXTENSION;
                        _filename = null;
                        // Because the constructor loads, any file move, default copy or Neuron
                        // rewrite happens on the first access to Instance.
                        Load();
                }

                /// <summary>
                /// Status of whether this instance has any parameters
                /// </summary>
                public bool HasEntries
                {
                        get
                        { 
                                // After a failed load (_isLoaded false) this re-reads the file on
                                // every call, so the count can change between calls.
                                if(!_isLoaded) Load();
                                return (_propertiesTable.Count>0); 
                        }
                }

                /// <summary>
                /// Load configuration file into hashtable.
                /// </summary>
                private bool Load()
                {
          // Load holds _syncRoot for its whole run, including the move or copy and any Flush, and
          // rechecks _isLoaded inside, so two callers that both saw it false do not both read the
          // file once the first succeeds. It always returns true; success shows only in _isLoaded.
          lock(_syncRoot)
          {
                                if(_isLoaded) return true;
                                try
                                {
                                        bool fileParsOK = true;
                                        bool isNeuronFile = false;

                                        // Flush, SetConfigurationItem and RemoveConfigurationItem
                                        // all write back to this same path.
                                        _filename = DirectoryFinder.GetDynamicConfigDirectory(_baseFilename);
                                        // No dynamic file: moving the Merlin file is tried before
                                        // copying the static default, and a moved file is marked
                                        // so its item types are matched by FindNeuronType first.
                                        if(!File.Exists(_filename))
                                        {
                                          if(MoveMerlinFile())
                                          {
                                            isNeuronFile = true;
                                          }
                                          else
                                          {
                                            // With neither source available the table stays empty
                                            // and counts as loaded; the file is created only when
                                            // a later Set or Remove calls Flush.
                                            if(!CopyDefaultFile()) 
                                            {
                                              _isLoaded = true;
                                              return true;
                                            }
                                          }
                                        }

                                        XmlDocument doc = new XmlDocument();
                                        // With no resolver, external resources such as a DTD or
                                        // external entities named in the file are not fetched
                                        // while loading.
                                        doc.XmlResolver = null;
                                        // A malformed file throws here, before the table is
                                        // cleared, so on a re-read the previous items stay in
                                        // place; the general catch below then marks the helper
                                        // loaded.
                                        doc.Load(_filename);

                                        _tracer.Debug("Load() - ConfigurationHelper loaded {0}",_filename);
                                        // The file is the whole configuration, so items no longer in it go.
                                        _propertiesTable.Clear();

                                        XmlElement nsRoot = doc.DocumentElement;
                                        // GetElementsByTagName searches all descendants, not only
                                        // children of the root, so property elements at any depth
                                        // are read.
                                        XmlNodeList xnl = nsRoot.GetElementsByTagName("property");
                                        foreach(XmlElement xe in xnl)
                                        {
                                                // there should be one and only one type element
                                                XmlNodeList tl = xe.GetElementsByTagName("type");
                                                // The count covers every descendant of the property,
                                                // so a type element nested inside its value also
                                                // counts; anything but exactly one aborts the rest
                                                // of the file through ConfigurationException,
                                                // leaving _isLoaded false.
                                                if(tl.Count!=1)
                                                {
                                                        _tracer.Warning("Load() - Invalid syntax in Global config file '{0}'; expected one <type> element - found {1} for {2}", _filename, tl.Count,xe.Name);
                                                  throw new ConfigurationException(
                                                    string.Format("Load() - Invalid syntax in Global config file '{0}'; expected one <type> element - found {1} for {2}", _filename, tl.Count, xe.Name)
                                                    );
                                                }

                                                // get all type stuff here first
                                                foreach(XmlElement tel in tl)
                                                {
                                                        Type tpe = null;
                                            // A file known to come from the Merlin location tries
                                            // the suffix match first; otherwise the exact full
                                            // name is tried first and only then the suffix match.
                                            if(isNeuronFile)    
                            {
                              tpe = FindNeuronType(tel.InnerText);
                              // try it the normal way too
                              if(tpe==null)
                              {
                                tpe = FindTypeInLoadedAssemblies(tel.InnerText);
                              }
                            }
                            else
                            {
                              tpe = FindTypeInLoadedAssemblies(tel.InnerText);   
                              if(tpe==null)
                              {
                                // Example: type text A.B.ConfigurationItemString fails the exact
                                // lookup, matches by suffix, and setting isNeuronFile makes the
                                // end of Load rewrite the file with the current full type name.
                                tpe = FindNeuronType(tel.InnerText);
                                if(tpe!=null)
                                {
                                  // This file should be saved as Merlin
                                  isNeuronFile = true;
                                }
                              }
                            }

                                                        if(tpe!=null)
                                                        {
                                                                // we have found the type, so get the rest of it
                                                                try
                                                                {
                                                                        // The resolved type needs a public parameterless
                                                                        // constructor and must derive from
                                                                        // ConfigurationItem; otherwise this throws, the
                                                                        // catch below logs it, the property is skipped and
                                                                        // fileParsOK turns false.
                                                                        ConfigurationItem ci = (ConfigurationItem) Activator.CreateInstance(tpe);
                                                                        ci.FromPropertyXmlElement(xe);
                                                                        // now we add to properties Hashtable
                                                                        if(_propertiesTable.ContainsKey(ci.Key))
                                                                        {
                                                                                // A later property with the same Key replaces an
                                                                                // earlier one, so for a duplicated name and user
                                                                                // pair the last one in the file wins.
                                                                                _propertiesTable.Remove(ci.Key);
                                                                                _propertiesTable.Add(ci.Key, ci);
                                                                        }
                                                                        else
                                                                        {
                                                                                _propertiesTable.Add(ci.Key, ci);
                                                                        }
                                                                }
                                                                catch(Exception e)
                                                                {
                                                                        _tracer.Warning("Load() - Unable to parse Configuration Item of type: {0} Text: {1}", tpe.FullName, tel, e);
                                                                        // Failures do not stop the loop; the remaining
                                                                        // properties still load, but _isLoaded ends false so
                                                                        // Set and Remove refuse to overwrite a file holding
                                                                        // items they could not read.
                                                                        fileParsOK = false;
                                                                }

                                                        }
                                                        else
                                                        {
                                                                _tracer.Warning("Load() - Unable to find ConfigurationItem of type: {0}", tel.InnerText);
                                                                fileParsOK = false;
                                                        }

                                                } // for every type
                                        } // for every property

                      // The helper counts as loaded only when every property was read.
                      _isLoaded = fileParsOK;

                      if(isNeuronFile)
                      {
                        // Rewrites the file with each item's full runtime type name so the next
                        // load resolves it through FindTypeInLoadedAssemblies; skipped after any
                        // failure so unreadable items are not dropped from disk.
                        if(fileParsOK) Flush();
                      }

                                } // try
                                catch (System.IO.FileNotFoundException)
                                {
                                        // For example when the file vanished between the existence
                                        // check and reading; the table is left as it is and
                                        // treated as loaded.
                                        _isLoaded = true;
                                }
                                catch (ConfigurationException e)
                                {
                                        // A property the file holds could not be read, so the table
                                        // lacks the rest of the file and is not written back.
                                        _tracer.Warning("Load() - Error parsing configuration file - ignoring rest of file", e);
                                        _isLoaded = false;
                                }
                                catch (Exception e)
                                {
                                        _tracer.Warning("Load() - Error parsing configuration file - ignoring rest of file", e);
                                        // Any other failure, such as malformed XML, still counts
                                        // as loaded, so a later Set or Remove writes the in-memory
                                        // table over the file.
                                        _isLoaded = true;
                                }
          } // lock
                        return true;
                }

                /// <summary>
                /// Returns false, swallowing any error, if the static default is absent or cannot
                /// be copied; File.Copy does not overwrite, so it succeeds only while the dynamic
                /// file is still missing.
                /// </summary>
                private bool CopyDefaultFile()
                {
                        String staticPath = DirectoryFinder.GetStaticAppConfigDirectory(_baseFilename);
                        if(!File.Exists(staticPath)) return false;
                        try
                        {
                                File.Copy(staticPath, _filename);
                        }
                        catch
                        {
                                return false;
                        }
                        return true;
                }

    /// <summary>
    /// Moves rather than copies, so after success the file exists only at the dynamic path; any
    /// failure is swallowed as false, letting Load fall back to the default copy.
    /// </summary>
    private bool MoveMerlinFile()
    {
      String neuronFile = DirectoryFinder.GetDynamicConfigDirectoryMerlin(_baseFilename);
      if(!File.Exists(neuronFile)) return false;
      try
      {
        File.Move(neuronFile, _filename);
      }
      catch
      {
        return false;
      }
      return true;
    }

    private Type FindNeuronType(string typeName)
    {
      Type neuronCi = typeof(ConfigurationItemString);
      // Case-insensitive suffix match: text ending in configurationitemstring maps to
      // ConfigurationItemString whatever its namespace; the string type is checked before the
      // element type, and null means unknown.
      if(typeName.ToLower().EndsWith(neuronCi.Name.ToLower()))
      {
        // just return the correct type
        return neuronCi;
      }
      Type neuronCie = typeof(ConfigurationItemElement);
      if(typeName.ToLower().EndsWith(neuronCie.Name.ToLower()))
      {
        // just return the correct type
        return neuronCie;
      }
      return null;
    }

                private Type FindTypeInLoadedAssemblies(string typeName)
                {
                        Type tpe = null;

                        // Only assemblies already loaded in the AppDomain are searched and none
                        // are loaded here, so a type in a not-yet-loaded assembly is not found;
                        // the name must be namespace-qualified without an assembly part, and the
                        // first assembly that knows it wins.
                        Assembly[] las = System.AppDomain.CurrentDomain.GetAssemblies();
                        foreach(Assembly a in las)
                        {
                                tpe = a.GetType(typeName);
                                if (tpe!=null) break;
                        }

                        return tpe;
                }

                /// <summary>
                /// Flush the in memory configuration table to an XML file.
                /// </summary>
                private void Flush()
                {
                        // The whole file is rebuilt from the table, so the written order follows
                        // Hashtable enumeration, not the order items were read or added.
                        XmlDocument doc = new XmlDocument();
                        // make the document root element in the right namespace
                        XmlElement root = doc.CreateElement(NS_PRE, "configuration", NS_URI); 

                        // Every caller holds _syncRoot here, so the table cannot change during
                        // enumeration.
                        foreach(ConfigurationItem ci in _propertiesTable.Values)
                        {
                                XmlElement el = ci.ToPropertyXmlElement(doc);
                                root.AppendChild(el);
                        }
                        doc.AppendChild(root);

                        // The writer replaces the existing file; the encoding writes a byte order
                        // mark and throws on characters it cannot encode. An exception here
                        // reaches Set or Remove after the table has already changed.
                        using (XmlTextWriter writer = new XmlTextWriter(_filename, new UTF8Encoding(true, true)))
                        {
                                writer.Formatting = Formatting.Indented;
                                writer.Indentation = 4;
                                doc.WriteTo(writer);
                        }
                }

                /// <summary>
                /// Get complete configuration table.
                /// </summary>
                /// <returns>Hashtable</returns>
                public Hashtable GetConfiguration()
                {
                        // Returns a shallow copy: adding or removing keys does not touch the
                        // cache, but the item objects are shared, and changes to them reach disk
                        // only when a later Set or Remove flushes.
                        if(!_isLoaded) Load();
                        lock(_syncRoot)
                        {
                                return (Hashtable)_propertiesTable.Clone();
                        }
                }

                /// <summary>
                /// Get the configuration item from the service properties configuration object.
                /// </summary>
                /// <param name="name">
                /// Configuration identifier.
                /// </param>
                /// <returns>
                /// Returns an instance of ConfigurationItem if ConfigurationItem with 
                /// given identifier exists and null if not.
                /// </returns>
                public ConfigurationItem GetConfigurationItem(string name)
                {
                  // A null user id makes the key the bare name, so this finds only items stored
                  // without a user.
                  return GetConfigurationItem(name, null);
                }

  public ConfigurationItem GetConfigurationItem(string name, string userId)
  {
                        if(!_isLoaded) Load();
                        lock(_syncRoot)
                        {
                                // The key is built exactly as the item builds its own Key, e.g.
                                // name Timeout with user u1 gives Timeout::u1; a missing key
                                // yields null from the Hashtable.
                                string key = ConfigurationItem.CreateKey(name, userId);
                                return (ConfigurationItem)_propertiesTable[key];
                        }
                }

                /// <summary>
                /// Set the configuration item with the given Configuration object.
                /// </summary>
                /// <param name="item">
                /// Configuration Item
                /// </param>
                public void SetConfigurationItem(ConfigurationItem item)
                {
                        if(!_isLoaded)
                        {
                                Load();
                        }

                        // A load that could not read every property leaves _isLoaded false;
                        // writing now would replace the file with a partial table, so the call
                        // throws instead.
                        if(!_isLoaded)
                        {
                                _tracer.Warning("SetConfigurationItem() - Unable to set the ConfigurationItem '{0}' in {1} because one or more types from the xml file could not be loaded.", item.Name, _filename);
                                throw new ConfigurationException("SetConfigurationItem() - Unable to set the ConfigurationItem '" + item.Name + "' in " + _filename + " because one or more types from the xml file could not be loaded.");
                        }

                        lock(_syncRoot)
                        {
                                // An existing entry with the same Key, including one loaded from
                                // the file, is replaced by this instance, and the whole file is
                                // then rewritten.
                                if (_propertiesTable.ContainsKey(item.Key))
                                {
                                        _propertiesTable[item.Key] = item;
                                }
                                else
                                {
                                        _propertiesTable.Add(item.Key, item);
                                }

                                Flush();
                        }
                }

  /// <summary>
  /// Remove configuration item with the given key
  /// </summary>
  /// <param name="name">
  /// Configuration Item name
  /// </param>
  /// <param name="userId">
  /// Configuration Item userid
  /// </param>
  public void RemoveConfigurationItem(string name, string userId)
  {
    if(!_isLoaded)
    {
      Load();
    }

    if(!_isLoaded)
    {
      _tracer.Warning("RemoveConfigurationItem() - Unable to remove the ConfigurationItem '{0}' from {1} because one or more types from the xml file could not be loaded.", name, _filename);
      throw new ConfigurationException("RemoveConfigurationItem() - Unable to remove the ConfigurationItem '" + name + "' from " + _filename + " because one or more types from the xml file could not be loaded.");
    }

    lock(_syncRoot)
    {
      string key = ConfigurationItem.CreateKey(name, userId);
      // Removing an absent key changes nothing in the table, but the file is still rewritten.
      if (_propertiesTable.ContainsKey(key))
      {
        _propertiesTable.Remove(key);
      }

      Flush();
    }
  }

        public void UpdateConfigurationItems()
        {
                // _lockObject guards only this check and reset, not the table; the reload itself
                // takes _syncRoot inside Load.
                lock(_lockObject)
                {
                        string staticPath = DirectoryFinder.GetDynamicConfigDirectory(_baseFilename);
                        // If the dynamic file is gone the current table is kept and nothing is
                        // reloaded, so the move or copy fallback in Load never runs from here.
                        if (!File.Exists(staticPath)) return;
                        // Clearing the flag makes the following Load re-read the file instead of
                        // returning early.
                        _isLoaded = false;
                } // lock
                Load();
        }


        /// <summary>
        /// Synchronization object for the properties table
        /// </summary>
                private static object _syncRoot = new object();

        /// <summary>
        /// Tracer.
        /// </summary>
                private static ITracer _tracer = InstrumentationFactory.CreateTracer(
                        typeof(ConfigurationHelper)
                        );

        /// <summary>
        /// Filename of the configuration file
        /// </summary>
        private string _baseFilename;

        /// <summary>
        /// Locking object used by singleton instance creation
        /// </summary>
        private static object _creationObject = new object();

        private static object _lockObject = new object();

        /// <summary>
        /// The singleton
        /// </summary>
                private static ConfigurationHelper _instance = null;
        }

}
