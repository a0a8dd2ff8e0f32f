/*
 * Builds a zone at startup from a JSON resource. It deserializes ZoneData, creates a Unity Terrain
 * from a grayscale heightmap with height-banded texture layers, optionally adds a water volume,
 * places props by template id, and optionally flattens a patch of terrain. The terrain is offset
 * by the zone radii, so this object's position lies at (major radius, minor radius) inside it.
 * Water, props and the terraform patch are placed relative to this object. Terraform runs in a
 * coroutine that looks for a Terrain under this object, so the terrain must already be parented
 * here.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using JetBrains.Annotations;
using System.Linq;
using Input = UnityEngine.Input;

using Random = UnityEngine.Random;

public class ZoneGenerator : MonoBehaviour
{
    /// <summary>
    /// Numeric name of the TextAsset under Resources/CZONE that Start loads.
    /// </summary>
    public int loadID;
    private ZoneData zoneData;
    /// <summary>
    /// When true, LoadZone starts the coroutine that flattens a patch of terrain around this
    /// object.
    /// </summary>
    public bool applyTerraform;
    /// <summary>
    /// Water is built only when this is set and the zone data also reports water.
    /// </summary>
    public bool spawnWater;

    void Start()
    {
        // Runs once, so later changes to loadID do not reload the zone.
        LoadZone(loadID);
    }




    /// <summary>
    /// Terrain and water failures are logged by the catch, but a missing zone file returns
    /// before props and terraform run.
    /// </summary>
    void LoadZone(int id)
    {
        // Load and parse CZONE data

        var json = Resources.Load<TextAsset>($"CZONE/{id}");
        if (json != null)
        {
            // JSON that parses to null is logged, and the zone is abandoned before any object is
            // created.
            zoneData = JsonConvert.DeserializeObject<ZoneData>(json.text);
            if (zoneData == null)
            {
                Debug.LogError($"Failed to deserialize ZoneData from {id}");
                return;
            }
            try
            {


                // Generate terrain

                var terrainGO = GenerateTerrainFromZone(zoneData);
                // Shifting by the radii puts this object at local (major radius, minor radius) on
                // the terrain; for example, at (0,0,0) with radii 200 and 150 the terrain origin
                // is (-200,0,-150).
                terrainGO.transform.position = transform.position - new Vector3(zoneData.zone_major_radius, 0f, zoneData.zone_minor_radius);
                terrainGO.name = zoneData.zone_name + " Terrain";
                // Parenting here lets WaitForTerrainAndTerraform find the Terrain with
                // GetComponentInChildren.
                terrainGO.transform.parent = this.transform;


                // Water
                if (zoneData.zone_has_water)
                {
                    if (spawnWater)
                    {
                        var waterObj = generateWater(zoneData);
                        waterObj.transform.parent = terrainGO.transform;
                        // Adding the radii back undoes the terrain offset, so the water cube is
                        // centred on this object's position.
                        waterObj.transform.position = terrainGO.transform.position + new Vector3(zoneData.zone_major_radius, 0, zoneData.zone_minor_radius);
                    }
                }
            }
            catch(Exception)
            {
                // Any exception skips the rest of terrain and water setup, but props and terraform
                // still run.
                Debug.Log(" FAILED TO BUILD TERRAIN OR WATER FOR ZONE: " + zoneData.zone_name);
            }
        }
        else
        {
            Debug.LogError($"Zone file not found in Resources/CZONE/{id}.json");
            return;
        }


        // Place static/structure objects
        try
        {
            // Props are placed even if terrain building failed, since they are positioned from
            // this object rather than from the terrain.
            populateProps(zoneData, this.transform);
        }
        catch(Exception)
        {
            Debug.Log(" FAILED TO POPULATE PROPS FOR ZONE: " + zoneData.zone_name);
        }

        // Terraform
        terraform(zoneData);
    }

    /// <summary>
    /// Spawns each terrain object up to its max population at random points, then places every zone
    /// prop at its spawn location. Each id is tried as a static first and as a structure second,
    /// with exceptions from either attempt ignored. An id that yields nothing is skipped for that
    /// iteration.
    /// </summary>
    public void GenerateTerrainObjects(ZoneData zoneData, Transform parent)
    {
        foreach (var obj in zoneData.zone_terrain_objects)
        {
            for (int i = 0; i < obj.terrain_object_max_pop; i++)
            {
                // Try static first
                GameObject spawned = null;
                try
                {
                    spawned = ShadowbaneAssembler.CreateStatic(obj.terrain_object_id.ToString());
                }
                catch(Exception)
                {
                }

                // If not found, try structure
                if (spawned == null)
                {
                    try
                    {
                        spawned = ShadowbaneAssembler.CreateStructure(obj.terrain_object_id.ToString());
                    }
                    catch (Exception)
                    {
                    }
                }

                // If still not found, skip
                if (spawned == null)
                {
                    continue;
                }

                // Parent to terrain
                spawned.transform.parent = parent;

                // Random offset
                float offsetX = UnityEngine.Random.Range(zoneData.zone_minor_radius * -1, zoneData.zone_minor_radius) + zoneData.zone_minor_radius;
                // Adding the radius after sampling shifts the ranges to 0..2 × minor radius on X
                // and 0..2 × major radius on Z from the parent's origin; for example, minor radius
                // 150 gives X in 0..300.
                float offsetZ = UnityEngine.Random.Range(zoneData.zone_major_radius * -1, zoneData.zone_major_radius) + zoneData.zone_major_radius;

                Vector3 localOffset = new Vector3(offsetX, 0f, offsetZ);

                // Elevate to terrain height
                var terrainComp = parent.GetComponentInChildren<Terrain>();
                // SampleHeight gives height relative to the terrain's own y, which is added to the
                // parent's y, so objects land on the surface when terrain and parent share a
                // height.
                float terrainY = terrainComp.SampleHeight(parent.position + localOffset);
                localOffset.y = terrainY;

                spawned.transform.position = parent.position + localOffset;
            }
        }

        foreach(var prop in zoneData.zone_prop_info)
        {
            PropBasicZone propData = prop.prop_data.prop_basic_zone;
            GameObject propObj = ShadowbaneAssembler.CreateStructure(propData.basic_zone_template_id.ToString());
            // An id with no structure file is skipped, so the remaining props are still placed.
            if (propObj == null)
            {
                continue;
            }
            // Props use only X and Z of the spawn location, relative to this object rather than
            // the parent, at this object's height.
            propObj.transform.position = transform.position + new Vector3(propData.basic_zone_spawn_location[0], 0, propData.basic_zone_spawn_location[2]);
            // The stored yaw is in radians; for example 1.5708 becomes about 90 degrees, and the
            // 180-degree turn makes it 270.
            float rot = propData.basic_zone_y_rot * Mathf.Rad2Deg + 180.0f;
            propObj.transform.rotation = Quaternion.Euler(0, rot, 0);
            propObj.transform.parent = this.transform;
        }
    }



    /// <summary>
    /// Builds a Terrain whose heights are sampled from a grayscale texture and whose layers are
    /// blended by height, or returns null when the zone has no terrain generation data.
    /// </summary>
    public static GameObject GenerateTerrainFromZone(ZoneData zoneData, int heightmapResolution = 513)
    {
        if (!zoneData.zone_has_terrain_gen)
        {
            return null;
        }
        
        var terrainGen = zoneData.zone_terrain_gen;

        GameObject terrainObj = new GameObject(zoneData.zone_name + "_Terrain");
        Terrain terrain = terrainObj.AddComponent<Terrain>();
        TerrainCollider terrainCollider = terrainObj.AddComponent<TerrainCollider>();

        TerrainData terrainData = new TerrainData();
        terrain.terrainData = terrainData;
        terrainCollider.terrainData = terrainData;

        terrainData.heightmapResolution = heightmapResolution;
        // The span max_y − min_y becomes the vertical size, so heightmap values 0..1 map onto that
        // span above the terrain's position.
        terrainData.size = new Vector3(
            terrainGen.terrain_x_size,
            terrainGen.terrain_max_y - terrainGen.terrain_min_y,
            terrainGen.terrain_z_size
        );

        // Load the heightmap as Texture2D from Resources
        Texture2D heightmap = Resources.Load<Texture2D>($"TEXTURE/{terrainGen.terrain_image}");
        if (heightmap == null)
        {
            Debug.LogError($"Heightmap not found in Resources/TEXTURE/{terrainGen.terrain_image}");
            // A missing heightmap returns the terrain with flat heights and no layers, and this
            // terrain is not replaced by the blank object below.
            return terrainObj;
        }

        // Sample heights
        float[,] heights = new float[heightmapResolution, heightmapResolution];
        for (int y = 0; y < heightmapResolution; y++)
        {
            for (int x = 0; x < heightmapResolution; x++)
            {
                // Dividing by resolution − 1 makes the first and last samples hit the texture
                // edges exactly; with 513, x = 256 gives 0.5.
                float xn = x / (float)(heightmapResolution - 1);
                float yn = y / (float)(heightmapResolution - 1);
                // Rows index Z and columns X, the order SetHeights expects, and the grayscale
                // value 0..1 is used directly as normalized height.
                heights[y, x] = heightmap.GetPixelBilinear(xn, yn).grayscale;
            }
        }

        terrainData.SetHeights(0, 0, heights);

        // Layers
        List<TerrainLayer> layers = new List<TerrainLayer>();
        // Kept parallel to layers, so index i of both refers to the same entry even when some
        // entries fail.
        List<List<double>> layerEntries = new List<List<double>>();
        if (zoneData.zone_textures != null)
        {
            for (int layerIndex = 0; layerIndex < zoneData.zone_textures.Count; layerIndex++)
            {
                // Each entry holds texture id, min height, max height, tile X, tile Y and max
                // opacity, in that order.
                var layer = CreateTerrainLayer(zoneData.zone_textures[layerIndex].ToArray());
                if (layer != null)
                {
                    layers.Add(layer);
                    layerEntries.Add(zoneData.zone_textures[layerIndex]);
                }
                else
                {
                    Debug.LogWarning($"Failed to create terrain layer at index {layerIndex}");
                }
            }
        }
        else
        {
            Debug.LogWarning("Zone textures array was null.");
        }

        if (layers.Count > 0)
        {
            terrainData.terrainLayers = layers.ToArray();

            Material mat = new Material(Shader.Find("Nature/Terrain/Diffuse"));
            terrain.materialTemplate = mat;
        }

        // Alphamap assignment
        int alphaWidth = terrainData.alphamapResolution;
        int alphaHeight = terrainData.alphamapResolution;
        // The third dimension holds one weight per successful layer, matching terrainLayers.
        float[,,] splatmap = new float[alphaHeight, alphaWidth, layers.Count];

        for (int y = 0; y < alphaHeight; y++)
        {
            for (int x = 0; x < alphaWidth; x++)
            {
                float xn = x / (float)(alphaWidth - 1);
                float yn = y / (float)(alphaHeight - 1);
                // GetInterpolatedHeight returns world units above the terrain's base, so it
                // compares directly with the entries' min and max values.
                float worldHeight = terrainData.GetInterpolatedHeight(xn, yn);

                float totalWeight = 0f;
                float[] weights = new float[layers.Count];

                // Each layer takes its height range from the entry that made it, so a skipped entry
                // does not shift the later layers.
                for (int i = 0; i < layers.Count; i++)
                {
                    var texEntry = layerEntries[i];
                    float minVal = (float)texEntry[1];
                    float maxVal = (float)texEntry[2];
                    float maxOpacity = (float)texEntry[5];

                    // Weight rises linearly from 0 at min to full opacity at max and stays there
                    // above max; for example, min 0, max 100, opacity 0.8 and height 25 give 0.25
                    // × 0.8 = 0.2.
                    float weight = Mathf.Clamp01((worldHeight - minVal) / (maxVal - minVal)) * maxOpacity;
                    weights[i] = weight;
                    totalWeight += weight;
                }

                for (int i = 0; i < layers.Count; i++)
                {
                    // Normalizing makes the weights sum to 1; for example, 0.2 and 0.6 become 0.25
                    // and 0.75. A point no layer covers gets all zeros.
                    splatmap[y, x, i] = totalWeight > 0f ? weights[i] / totalWeight : 0f;
                }
            }
        }

        terrainData.SetAlphamaps(0, 0, splatmap);

        if (layers.Count == 0 )
        {
            // With no usable layers the terrain is discarded and an empty GameObject returned. The
            // zone then has no Terrain, and a terraform wait ends in its timeout.
            GameObject.Destroy(terrainObj);
            return new GameObject("BlankTerrain");
        }
        return terrainObj;
}

    /// <summary>
    /// Needs at least six values, since the splat loop reads index 5.
    /// </summary>
    private static TerrainLayer CreateTerrainLayer(double[] texData)
    {
        if (texData == null || texData.Length < 6)
        {
            Debug.LogWarning("Invalid texture entry, cannot create TerrainLayer.");
            return null;
        }

        int textureId = (int)texData[0];
        float tileX = (float)texData[3];
        float tileY = (float)texData[4];

        // Textures are looked up by numeric id under Resources/TEXTURE; a missing one returns
        // null, and the caller logs and skips that entry.
        Texture2D texture = Resources.Load<Texture2D>($"TEXTURE/{textureId}");
        if (texture == null)
        {
            return null;
        }

        // Repeat wrap lets the texture tile across the terrain once per tileSize world units.
        texture.wrapMode = TextureWrapMode.Repeat;

        return new TerrainLayer
        {
            diffuseTexture = texture,
            tileSize = new Vector2(tileX, tileY)
        };
    }
    /// <summary>
    /// Builds the water as a trigger cube on the Ignore Raycast layer, so objects pass through it
    /// and raycasts skip it, sized to the terrain footprint.
    /// </summary>
    static GameObject generateWater(ZoneData zoneData)
    {
        GameObject waterObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        waterObj.GetComponent<BoxCollider>().isTrigger = true;
        waterObj.layer = LayerMask.NameToLayer("Ignore Raycast");
        var water = zoneData.zone_water;
        Material waterMat = StructureCache.GetMaterial(water.water_texture, "ALPHA");
        // water_color supplies RGBA in that order and must hold at least four values.
        waterMat.color = new Color(water.water_color[0], water.water_color[1], water.water_color[2], water.water_color[3]);
        waterMat.mainTextureScale = new Vector2(100f, 100f);
        waterObj.GetComponent<MeshRenderer>().materials = new Material[] { waterMat };
        // The cube is centred on its position, so with terrain_max_y 100 it is 75 tall and spans
        // 37.5 above and below the water's y.
        waterObj.transform.localScale = new Vector3(zoneData.zone_terrain_gen.terrain_x_size, zoneData.zone_terrain_gen.terrain_max_y*0.75f, zoneData.zone_terrain_gen.terrain_z_size);
        return waterObj;

    }

    /// <summary>
    /// Later matches win: an id found under STRUCTURE or ASSETSTRUCTURE overrides a STATIC match,
    /// and the object built before is destroyed.
    /// </summary>
    static void populateProps(ZoneData zoneData,Transform zone)
    {
        foreach (var prop in zoneData.zone_prop_info)
        {
            GameObject propObj = null;
            // Each folder is checked only for a TextAsset named by the template id; the assembler
            // then builds the object.
            if (Resources.Load<TextAsset>("COBJECTS/STATIC/" + prop.prop_data.prop_basic_zone.basic_zone_template_id.ToString()) != null)
            {
                propObj = ShadowbaneAssembler.CreateStatic(prop.prop_data.prop_basic_zone.basic_zone_template_id.ToString());
            }

            if (Resources.Load<TextAsset>("COBJECTS/STRUCTURE/" + prop.prop_data.prop_basic_zone.basic_zone_template_id.ToString()) != null)
            {
                if (propObj != null)
                {
                    // Destroy takes effect at the end of the frame, so the discarded object exists
                    // until then.
                    Destroy(propObj);
                }
                propObj = ShadowbaneAssembler.CreateStructure(prop.prop_data.prop_basic_zone.basic_zone_template_id.ToString());
            }

            if (Resources.Load<TextAsset>("COBJECTS/ASSETSTRUCTURE/" + prop.prop_data.prop_basic_zone.basic_zone_template_id.ToString()) != null)
            {
                if (propObj != null)
                {
                    Destroy(propObj);
                }
                // ASSETSTRUCTURE matches are built with CreateStructure as well.
                propObj = ShadowbaneAssembler.CreateStructure(prop.prop_data.prop_basic_zone.basic_zone_template_id.ToString());
            }

            if (propObj == null)
            {
                Debug.LogError("NO PROP FOUND FOR ID: " + prop.prop_data.prop_basic_zone.basic_zone_template_id.ToString());
                // Skipped, so the remaining props are still placed.
                continue;
                
            }
            float propRotation = prop.prop_data.prop_basic_zone.basic_zone_y_rot;
            // The yaw is in radians and is converted to degrees about the world up axis.
            propObj.transform.rotation = Quaternion.AngleAxis(propRotation * Mathf.Rad2Deg, Vector3.up);
            // Scale is set before parenting; assigning parent keeps the world transform, so the
            // prop keeps a world scale of 1.
            propObj.transform.localScale = new Vector3(1f, 1f, 1f);
            propObj.transform.parent = zone;

            float[] position = prop.prop_data.prop_basic_zone.basic_zone_spawn_location;
            // Only X and Z of the spawn location are used, so every prop sits at the zone object's
            // height.
            propObj.transform.position = zone.position + new Vector3(position[0], 0f, position[2]);

        }

        return;
    }


    /// <summary>
    /// Flattens a rectangle of the heightmap centred on worldPos to the given world height. World
    /// sizes are converted to heightmap samples, with at least 10 samples per side.
    /// </summary>
    void terraformApplication(Terrain terrain, Vector3 worldPos, float worldUnitXsize, float worldUnitZsize, float worldHeight)
    {
        if (terrain == null)
        {
            Debug.LogWarning("Terraform: No terrain provided.");
            return;
        }

        TerrainData td = terrain.terrainData;
        // As called from terraform, worldPos is this object's position, which lies at (major
        // radius, minor radius) in terrain space because of the offset in LoadZone.
        Vector3 localPos = worldPos - terrain.transform.position;
        Debug.Log($"World position: {worldPos}, Terrain origin: {terrain.transform.position}, Local position: {localPos}");

        // Clamp local XZ to terrain bounds
        localPos.x = Mathf.Clamp(localPos.x, 0f, td.size.x);
        // Clamping keeps a position outside the terrain on its nearest edge instead of producing
        // out-of-range indices.
        localPos.z = Mathf.Clamp(localPos.z, 0f, td.size.z);
        Debug.Log($"Clamped local position: {localPos}");

        // Units per heightmap sample
        float unitsPerHeightmapXSample = td.size.x / (td.heightmapResolution - 1f);
        // With size 1024 and resolution 513, each sample covers 2 world units.
        float unitsPerHeightmapZSample = td.size.z / (td.heightmapResolution - 1f);
        Debug.Log($"Units per sample: X={unitsPerHeightmapXSample:F3}, Z={unitsPerHeightmapZSample:F3}");

        // Compute patch size in heightmap samples using separate X and Z
        int patchSizeX = Mathf.Max(10, Mathf.RoundToInt(worldUnitXsize / unitsPerHeightmapXSample));
        // The radii are passed as sizes, so a major radius of 200 at 2 units per sample gives a
        // patch 100 samples wide.
        int patchSizeZ = Mathf.Max(10, Mathf.RoundToInt(worldUnitZsize / unitsPerHeightmapZSample));
        Debug.Log($"Patch size in samples (width x height): {patchSizeX} x {patchSizeZ}");

        // Compute heightmap indices for world position
        int centerX = Mathf.RoundToInt(localPos.x / unitsPerHeightmapXSample);
        int centerZ = Mathf.RoundToInt(localPos.z / unitsPerHeightmapZSample);
        Debug.Log($"Heightmap center indices: ({centerX},{centerZ})");

        // Compute start/end indices for patch
        int startX = Mathf.Clamp(centerX - patchSizeX / 2, 0, td.heightmapResolution - 1);
        // Continuing the example, centre index 100 gives start 50 and end 149. At the lower edge
        // the start clamps to 0 and the patch keeps its size; at the upper edge the end clamps and
        // the patch shrinks.
        int startZ = Mathf.Clamp(centerZ - patchSizeZ / 2, 0, td.heightmapResolution - 1);
        int endX = Mathf.Clamp(startX + patchSizeX - 1, 0, td.heightmapResolution - 1);
        int endZ = Mathf.Clamp(startZ + patchSizeZ - 1, 0, td.heightmapResolution - 1);
        Debug.Log($"Patch bounds: startX={startX}, endX={endX}, startZ={startZ}, endZ={endZ}");

        // Convert inclusive indices to patch dimensions for SetHeights
        int patchWidth = endX - startX + 1;
        int patchHeight = endZ - startZ + 1;
        Debug.Log($"Final patch size in samples: width={patchWidth}, height={patchHeight}");

        if (patchWidth <= 0 || patchHeight <= 0)
        {
            Debug.LogWarning("Terraform patch size is zero. Nothing to do.");
            return;
        }

        // Get current heights in patch
        float[,] heights = td.GetHeights(startX, startZ, patchWidth, patchHeight);
        Debug.Log("Retrieved current terrain heights.");

        // Compute normalized height
        float normalizedHeight = Mathf.Clamp01((worldHeight - terrain.transform.position.y) / td.size.y);
        Debug.Log($"Target world height: {worldHeight}, normalized height: {normalizedHeight:F3}");

        // Flatten patch
        for (int z = 0; z < patchHeight; z++)
        {
            for (int x = 0; x < patchWidth; x++)
            {
                heights[z, x] = normalizedHeight;
            }
        }
        Debug.Log("Flattened patch in memory.");

        // Apply patch back
        td.SetHeights(startX, startZ, heights);
        Debug.Log("Applied patch to terrain.");
    }



    /// <summary>
    /// Does nothing unless applyTerraform is set. The patch is centred on this object, sized by the
    /// zone radii and flattened to this object's height.
    /// </summary>
    void terraform(ZoneData zoneData)
    {
        if (applyTerraform)
        {
            StartCoroutine(WaitForTerrainAndTerraform(zoneData, transform.position, zoneData.zone_major_radius, zoneData.zone_minor_radius,transform.position.y));
        }
    }

    /// <summary>
    /// Waits up to 10 seconds of frame time for this zone's own terrain, the one under this object.
    /// </summary>
    private IEnumerator WaitForTerrainAndTerraform(ZoneData zoneData,Vector3 worldPos, float sizeX, float sizeZ, float height)
    {
        // The timer sums Time.deltaTime, so with timeScale 0 it never advances and the wait
        // continues.
        float timeout = 10f; // Max wait time in seconds
        float timer = 0f;

        Terrain activeTerrain = GetComponentInChildren<Terrain>();

        // Keep checking until terrain exists or timeout = 10 seconds
        while (activeTerrain == null && timer < timeout)
        {
            Debug.Log("No active Terrain found when attempting to terraform for Zone: " + zoneData.zone_name);
            timer += Time.deltaTime;
            // Yielding null resumes next frame, so the search repeats once per frame and logs each
            // time it fails.
            yield return null;
            activeTerrain = GetComponentInChildren<Terrain>();
        }

        if (activeTerrain == null)
        {
            Debug.LogWarning("Failed to find active Terrain after 10 seconds. Aborting terraform.");
            yield break;
        }

       
        terraformApplication(activeTerrain, worldPos, sizeX, sizeZ, height);
    }


}
