/*
 * Keeps the set of skybox identifiers saved in the preferences file and raises a change event
 * whenever it is modified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Models;

/// <summary>
/// Opt-in serialization means only the private set is written to JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class VolumetricSkyboxesList {
  public static string CurrentPath => Path.Combine(PathsUtils.PreferencesPath, "VolumetricSkyboxes.json");

  [JsonProperty]
  private HashSet<string> _guids = new HashSet<string>();
  
  /// <summary>
  /// Returns the live set, so changes made through it raise no OnChanged.
  /// </summary>
  public HashSet<string> Guids => _guids;
  public int Count => _guids.Count;

  public event Action OnChanged;

  public void Add(string guid) {
    // The event fires even when the identifier was already present, and Remove likewise fires when
    // it was absent.
    _guids.Add(guid);
    OnChanged?.Invoke();
  }

  public void Remove(string guid) {
    _guids.Remove(guid);
    OnChanged?.Invoke();
  }

  public bool Has(string guid) {
    return _guids.Contains(guid);
  }
}
