// Stand-in for the game (ULTRAKILL): the arena terminal (shop tabs, custom textures, settings) and the
// paged directory browser that the game's terminal lists use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>A terminal tab: a press shows some panels and hides others.</summary>
public class ShopButton : MonoBehaviour
{
    public GameObject[] toActivate = Array.Empty<GameObject>();
    public GameObject[] toDeactivate = Array.Empty<GameObject>();

    private void Awake() => GetComponent<Button>().onClick.AddListener(Press);

    private void Press()
    {
        foreach (GameObject go in toDeactivate) go.SetActive(false);
        foreach (GameObject go in toActivate) go.SetActive(true);
    }
}

/// <summary>The terminal's pointer: a shot or punch on a control fires OnPressed.</summary>
public class ControllerPointer : MonoBehaviour
{
    public UnityEvent OnPressed = new UnityEvent();
}

public class CyberGrindSettingsNavigator : MonoBehaviour
{
}

/// <summary>The arena's sky and grid textures; the user's images are applied to the sky (mode 0) or grid (mode 1).</summary>
public class CustomTextures : MonoBehaviour
{
    [SerializeField] private GameObject gridWrapper;
    [SerializeField] private Button skyboxBtn;
    [SerializeField] private Button gridBtn;
    [SerializeField] private Button emissionBtn;
    [SerializeField] private Button fogBtn;
    [SerializeField] private Material skyMaterial;
    [SerializeField] private Material[] gridMaterials;
    private Dictionary<string, Texture2D> imageCache = new Dictionary<string, Texture2D>();
    private bool editBase = true;
    private bool editTop;
    private bool editTopRow;
    private int currentEditMode;

    private void Start() => RenderSettings.skybox = skyMaterial;

    public void SetTexture(string key)
    {
        Texture2D texture = imageCache[key];
        if (currentEditMode == 0) skyMaterial.mainTexture = texture;
        if (currentEditMode != 1) return;
        if (editBase) gridMaterials[0].mainTexture = texture;
        if (editTop) gridMaterials[1].mainTexture = texture;
        if (editTopRow) gridMaterials[2].mainTexture = texture;
    }
}

public interface IDirectoryTree<T>
{
    string name { get; }
    IDirectoryTree<T> parent { get; set; }
    IEnumerable<IDirectoryTree<T>> children { get; }
    IEnumerable<T> files { get; }
    void Refresh();
    IEnumerable<T> GetFilesRecursive();
}

/// <summary>Lists a directory tree a page at a time, folders before files.</summary>
public abstract class DirectoryTreeBrowser<T> : MonoBehaviour
{
    [SerializeField] protected GameObject itemButtonTemplate;
    [SerializeField] protected GameObject folderButtonTemplate;
    [SerializeField] protected Transform itemParent;
    protected IDirectoryTree<T> currentDirectory;
    protected int currentPage;
    private readonly List<Action> _cleanUp = new List<Action>();

    protected abstract int maxPageLength { get; }
    protected abstract IDirectoryTree<T> baseDirectory { get; }
    protected abstract Action BuildLeaf(T item, int indexInPage);
    protected abstract Action BuildDirectory(IDirectoryTree<T> folder, int indexInPage);

    /// <summary>With setToPageZero the directory is read again and the first page shown.</summary>
    public void Rebuild(bool setToPageZero = false)
    {
        _cleanUp.ForEach(a => a());
        _cleanUp.Clear();
        if (setToPageZero)
        {
            currentDirectory.Refresh();
            currentPage = 0;
        }
        List<object> entries = currentDirectory.children.Cast<object>().Concat(currentDirectory.files.Cast<object>()).ToList();
        List<object> page = entries.Skip(currentPage * maxPageLength).Take(maxPageLength).ToList();
        for (int i = 0; i < page.Count; i++)
            _cleanUp.Add(page[i] is IDirectoryTree<T> folder ? BuildDirectory(folder, i) : BuildLeaf((T)page[i], i));
    }

    public void StepDown(IDirectoryTree<T> folder)
    {
        currentDirectory = folder;
        Rebuild(true);
    }

    public void StepUp()
    {
        if (currentDirectory.parent == null) return;
        currentDirectory = currentDirectory.parent;
        Rebuild(true);
    }

    public void NextPage()
    {
        int count = currentDirectory.children.Count() + currentDirectory.files.Count();
        if ((currentPage + 1) * maxPageLength >= count) return;
        currentPage++;
        Rebuild();
    }

    public void PreviousPage()
    {
        if (currentPage == 0) return;
        currentPage--;
        Rebuild();
    }
}
