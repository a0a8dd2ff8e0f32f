using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Asset tables keyed by file id, filled on Awake from every JSON file of their Resources folders;
/// StructureCache and ZoneCache find it on the "AssetData" object.
/// </summary>
public class GameLoader : MonoBehaviour
{
    public Dictionary<int, ZoneData> Zones = new Dictionary<int, ZoneData>();
    public Dictionary<int, StructureData> Structures = new Dictionary<int, StructureData>();
    public Dictionary<int, StaticData> Statics = new Dictionary<int, StaticData>();
    public Dictionary<int, RenderData> Renders = new Dictionary<int, RenderData>();
    public Dictionary<int, MeshData> Meshes = new Dictionary<int, MeshData>();

    void Awake()
    {
        Fill(Zones, "CZONE");
        // Asset structures share the structure layout, as the assembler reads both folders.
        Fill(Structures, "COBJECTS/STRUCTURE");
        Fill(Structures, "COBJECTS/ASSETSTRUCTURE");
        Fill(Statics, "COBJECTS/STATIC");
        Fill(Renders, "RENDER");
        Fill(Meshes, "MESH");
    }

    /// <summary>
    /// Each file name is the record's id.
    /// </summary>
    void Fill<T>(Dictionary<int, T> table, string folder)
    {
        foreach (TextAsset file in Resources.LoadAll<TextAsset>(folder))
        {
            table[System.Convert.ToInt32(file.name)] = JsonConvert.DeserializeObject<T>(file.text);
        }
    }
}
