/*
 * Holds the results of one scan. The constructor indexes directory, file and registry key states
 * by the pattern that produced them, and maps each group to its own state list. The getters read
 * through the group map, either across all groups or for one group chosen by exact name, and build
 * their result lists on each call. The group map keeps each group's States list itself rather than
 * a copy, so states added to a group later still show up in these getters.
 */
using ChuckCore.Collections;
using ChuckCore.Model.Patterns;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChuckCore.Model.Results {
  public class WgoResults {
    /// <summary>
    /// Keys are the constructor's groups whose States is non-null; values are those same States
    /// lists, not snapshots.
    /// </summary>
    private readonly Dictionary<CGroup, IList<AbstractState>> _groupStateMapping = new Dictionary<CGroup, IList<AbstractState>>();
    private string _name;
    /// <summary>
    /// Each pattern maps to one list of its states with no duplicates; directory, file and registry
    /// states of one pattern share that list.
    /// </summary>
    private readonly Dictionary<CPattern, IList<AbstractState>> _patternStateMapping = new Dictionary<CPattern, IList<AbstractState>>();
    private readonly DateTime _informationCreationTime;


    /// <summary>
    /// Builds a new list of the group keys on every read, so each getter that searches by name
    /// makes one copy per call.
    /// </summary>
    public IEnumerable<CGroup> Groups {
      get {
        var groups = new SynchronizedList<CGroup>();
        groups.AddRange(_groupStateMapping.Keys.ToList());
        return groups;
      }
    }

    public string Name {
      get { return _name; }
    }

    public DateTime CreationTime {
      get { return _informationCreationTime; }
    }

    /// <summary>
    /// Constructor for the WgoResults-Class
    /// </summary>
    /// <param name="groups">List of Groups that were searched</param>
    /// <param name="diskStates">List of DiskStates that were scanned</param>
    /// <param name="directoryStates">List of DirectoryStates that were scanned</param>
    /// <param name="fileStates">List of FileStates that were scanned</param>
    /// <param name="registryKeyStates">List of RegistryKeyStates that were scanned</param>
    /// <param name="groupPatternMapping">GroupPatternMapping that tells which group belongs to which pattern</param>
    public WgoResults(IEnumerable<CGroup> groups, List<DiskState> diskStates, IEnumerable<DirectoryState> directoryStates, IEnumerable<FileState> fileStates, IEnumerable<RegistryKeyState> registryKeyStates, GroupPatternMapping groupPatternMapping)
    {
      // Local time of construction, captured before any state is indexed.
      _informationCreationTime = DateTime.Now;
      if (groups == null) throw new ArgumentNullException("groups", "Parameter is null!");
      if (directoryStates == null) throw new ArgumentNullException("directoryStates", "Parameter is null!");
      if (fileStates == null) throw new ArgumentNullException("fileStates", "Parameter is null!");
      if (registryKeyStates == null) throw new ArgumentNullException("registryKeyStates", "Parameter is null!");
      if (groupPatternMapping == null) throw new ArgumentNullException("groupPatternMapping", "Parameter is null!");

      foreach (DirectoryState ds in directoryStates) {
        CPattern pattern = ds.DirectoryPattern;
        // A new list is registered only after the state is added, so no pattern maps to an empty
        // list; two states of one pattern yield one entry holding two states.
        bool patternKnown = _patternStateMapping.ContainsKey(pattern);
        IList<AbstractState> states = patternKnown ? _patternStateMapping[pattern] : new SynchronizedList<AbstractState>();
        // Contains uses the state type's equality, so a state passed twice is stored once.
        if (!states.Contains(ds)) {
          states.Add(ds);
        }
        if (!patternKnown)
          _patternStateMapping.Add(pattern, states);
      }
      foreach (FileState fileState in fileStates) {
        CPattern pattern = fileState.FilePattern;
        bool patternKnown = _patternStateMapping.ContainsKey(pattern);
        IList<AbstractState> states = patternKnown ? _patternStateMapping[pattern] : new SynchronizedList<AbstractState>();
        if (!states.Contains(fileState)) {
          states.Add(fileState);
        }
        if (!patternKnown)
          _patternStateMapping.Add(pattern, states);
      }
      foreach (RegistryKeyState registryKeyState in registryKeyStates) {
        CPattern pattern = registryKeyState.RegistryKeyPattern;
        bool patternKnown = _patternStateMapping.ContainsKey(pattern);
        IList<AbstractState> states = patternKnown ? _patternStateMapping[pattern] : new SynchronizedList<AbstractState>();
        if (!states.Contains(registryKeyState)) {
          states.Add(registryKeyState);
        }
        if (!patternKnown)
          _patternStateMapping.Add(pattern, states);
      }
      foreach (CGroup cGroup in groups) {
        if (cGroup.States != null) {
          // Holding the list's SyncRoot during the add stops any other thread that locks the same
          // root from changing the list meanwhile. Dictionary.Add throws if the same group appears
          // twice in groups.
          lock (cGroup.States.SyncRoot) {
            _groupStateMapping.Add(cGroup, cGroup.States);
          }
        }
      }
    }

    public IEnumerable<AbstractState> GetStatesForGroup(CGroup cGroup) {
      // Returns a new list even for an unknown group, so callers can change the result without
      // touching the stored states.
      IEnumerable<AbstractState> states = _groupStateMapping.ContainsKey(cGroup) ? _groupStateMapping[cGroup] : new List<AbstractState>();
      var copy = new List<AbstractState>();
      copy.AddRange(states);
      return copy;
    }

    public List<FileState> GetFileStates(string groupName = null) {
      // A null or empty name collects states across every group in the map. A name picks the first
      // group whose Name equals it exactly, and an unmatched name gives an empty list.
      if (string.IsNullOrEmpty(groupName)) {
        var fileStates = new List<FileState>();
        foreach (var cGroup in Groups) {
          fileStates.AddRange(cGroup.States.GetListOfType<FileState>());
        }
        return fileStates;
      }
      var group = Groups.FirstOrDefault(cGroup => cGroup.Name.Equals(groupName));
      if (group != null) {
        return group.States.GetListOfType<FileState>();
      }
      return new List<FileState>();
    }

    public List<FileContentState> GetFileContentStates(string groupName = null) {
      if (string.IsNullOrEmpty(groupName)) {
        var fileContentStates = new List<FileContentState>();
        foreach (var cGroup in Groups) {
          fileContentStates.AddRange(cGroup.States.GetListOfType<FileContentState>());
        }
        return fileContentStates;
      }
      var group = Groups.FirstOrDefault(cGroup => cGroup.Name.Equals(groupName));
      if (group != null) {
        return group.States.GetListOfType<FileContentState>();
      }
      return new List<FileContentState>();
    }

    /// <summary>
    /// Unlike the two getters above, groupName has no default and must be passed, though null still
    /// selects all groups.
    /// </summary>
    public List<RegistryKeyState> GetRegistryStates(string groupName) {
      if (string.IsNullOrEmpty(groupName)) {
        var states = new List<RegistryKeyState>();
        foreach (var cGroup in Groups) {
          states.AddRange(cGroup.States.GetListOfType<RegistryKeyState>());
        }
        return states;
      }
      var group = Groups.FirstOrDefault(cGroup => cGroup.Name.Equals(groupName));
      if (group != null) {
        return group.States.GetListOfType<RegistryKeyState>();
      }
      return new List<RegistryKeyState>();
    }

    /// <summary>
    /// Returns a copy of the states for each given group
    /// </summary>
    /// <param name="groupName"></param>
    /// <returns></returns>
    public List<AbstractState> GetAllStatesForGroup(string groupName) {
      // All groups are read through GetCopyOfElements, while a single named group goes through
      // GetListOfType<AbstractState>.
      if (string.IsNullOrEmpty(groupName)) {
        var allStates = new List<AbstractState>();
        foreach (var cGroup in Groups) {
          allStates.AddRange(cGroup.States.GetCopyOfElements());
        }
        return allStates;
      }
      var group = Groups.FirstOrDefault(cGroup => cGroup.Name.Equals(groupName));
      if (group != null) {
        return group.States.GetListOfType<AbstractState>();
      }
      return new List<AbstractState>();
    }
  }
}
