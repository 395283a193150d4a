/*
 * Builds one shared, lazily created catalog of part prefabs. load lists the .prefab files in the
 * folder given by DataPathManager.prefabPartsData and loads each one by file name through
 * Resources under m_basePath. Each prefab that carries a Part component is stored by partId, and
 * also in a per-type table chosen by its type. createPart then clones a loaded prefab by id. load
 * has to run before createPart, or every lookup returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class PartLibrary {
    /// <summary>
    /// Created on the first read of instance. The constructor is private, so this property is the
    /// only way to get the catalog.
    /// </summary>
    private static PartLibrary m_instance = null;
    public static PartLibrary instance {
        get {
            if(m_instance == null) {
                m_instance = new PartLibrary();
            }
            return m_instance;
        }
    }
    
    private List<Part> m_extraList = new List<Part>();
    /// <summary>
    /// Holds every loaded part by partId, whatever its type. A later prefab with the same id
    /// replaces the earlier one.
    /// </summary>
    private SortedDictionary<int, Part> m_parts = new SortedDictionary<int, Part>();

    private SortedDictionary<int, Background> m_backgrounds = new SortedDictionary<int, Background>();
    private SortedDictionary<int, Goods> m_goods = new SortedDictionary<int, Goods>();
    private SortedDictionary<int, Road> m_roads = new SortedDictionary<int, Road>();
    private SortedDictionary<int, Door> m_doors = new SortedDictionary<int, Door>();
    private SortedDictionary<int, Place> m_places = new SortedDictionary<int, Place>();
    private SortedDictionary<int, Stair> m_stairs = new SortedDictionary<int, Stair>();
    private SortedDictionary<int, Gate> m_gates = new SortedDictionary<int, Gate>();
    private SortedDictionary<int, Player> m_characters = new SortedDictionary<int, Player>();
    /// <summary>
    /// Only one gateway is kept, and each GATEWAY prefab loaded overwrites the previous one.
    /// </summary>
    private Gateway m_gateway;

    private string m_basePath = "Prefabs/Parts/";
    private PartLibrary() {
    }

    /// <summary>
    /// Returns a fresh copy of the stored prefab rather than the prefab itself, so changes to the
    /// result leave the catalog untouched. An unknown id gives null.
    /// </summary>
    public Part createPart(int partId) {
        if(m_parts.ContainsKey(partId)) {
            return GameObject.Instantiate(m_parts[partId]);
        }
        return null;
    }

    public void load() {
        _loadAssets(DataPathManager.prefabPartsData);
    }

    public bool save() {
        return true;
    }

    private void _loadAssets(string path) {
        DirectoryInfo directory = new DirectoryInfo(path);
        foreach(FileInfo fi in directory.GetFiles()) {
            if(fi.Extension == ".prefab") {
                // Strips the extension, so "Door01.prefab" becomes "Door01", because
                // Resources.Load takes paths without extensions.
                string name = fi.Name.Substring(0, fi.Name.LastIndexOf('.'));
                _loadAsset(name);
            }
        }
    }

    private void _loadAsset(string name) {
        // The disk folder is only used to list names. The prefab must also be reachable as a
        // resource at m_basePath plus the name, or the error below is logged and it is skipped.
        GameObject assetObj = (GameObject)Resources.Load(this.m_basePath + name);

        if(assetObj == null) {
            Debug.LogError("Load asset failed! :" + this.m_basePath + name);
            return;
        }

        Part part = assetObj.GetComponent<Part>();
        if(part == null) {
            Debug.LogError("Not a Part! :" + this.m_basePath + name);
            return;
        }
        // Stored in the general table before the type switch, so types with no case below can
        // still be cloned by createPart.
        m_parts[part.partId] = part;
        switch(part.type) {
            case Part.Type.BACKGROUND:
            Background bg = part as Background;
            this.m_backgrounds[bg.partId] = bg;
            break;
            case Part.Type.CHARACTER:
            Player ch = part as Player;
            this.m_characters[ch.partId] = ch;
            break;
            case Part.Type.DOOR:
            Door door = part as Door;
            this.m_doors[door.partId] = door;
            break;
            case Part.Type.GOODS:
            Goods goods = part as Goods;
            this.m_goods[goods.partId] = goods;
            break;
            case Part.Type.PLACE:
            Place place = part as Place;
            this.m_places[place.partId] = place;
            break;
            case Part.Type.ROAD:
            Road road = part as Road;
            this.m_roads[road.partId] = road;
            break;
            case Part.Type.STAIR:
            Stair stair = part as Stair;
            this.m_stairs[stair.partId] = stair;
            break;
            case Part.Type.GATE:
            Gate gate = part as Gate;
            this.m_gates[gate.partId] = gate;
            break;
            case Part.Type.GATEWAY:
            Gateway gateway = part as Gateway;
            this.m_gateway = gateway;
            break;
            default:
            break;
        }
    }

}
