// The start: does the mod loader's and the game's part and no more. The game folder comes from the
// first argument; the plug-in is created as BepInEx creates it, then the arena is loaded and run.
using System.IO;
using UnityEngine;
using VolumetricSkyboxes;

string game = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
Application.dataPath = Path.Combine(game, "ULTRAKILL_Data");
Directory.CreateDirectory(Application.dataPath);

var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<VolumetricSkyboxesPlugin>();

SceneHelper.LoadScene("Endless");
Engine.RunFrames(50);
Debug.Log($"Arena running; skybox files are read from {Path.Combine(game, "Cybergrind", "VolumetricSkyboxes")}");
