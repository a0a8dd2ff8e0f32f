/*
 * Builds zones from JSON resources and checks the result: terrain size, heights and splat weights,
 * water, the flattened centre, placed props and scattered objects. It also covers object building
 * by ShadowbaneAssembler and StructureCache, zone building by ZoneCache, and the camera and
 * texture scrolling in a loaded world. Zone and Prop compose the JSON that OwnResources writes
 * next to a full copy of the resources. OwnResources then points RESOURCES_ROOT at that copy, so
 * it must run before anything loads a zone. Splat, AssertNear and Tolerance compare results to
 * three decimals.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Assembler = ShadowbaneAssembler;

public class WorldTests : HostTest
{
    /// <summary>
    /// A zone over the ridge heightmap of tests/Data (TEXTURE/200: 0 at both sides, 238 of 255 in
    /// the middle of x), 100 units a side and 100 high.
    /// </summary>
    static string Zone(float majorRadius, string textures, string props, int heightmap = 200)
    {
        // The terrain block fixes size and height range at 100 units. majorRadius feeds
        // zone_major_radius, which decides how far the centre is flattened.
        return "{ \"zone_name\": \"Ridge\", \"zone_major_radius\": " + majorRadius + ", \"zone_minor_radius\": 50, \"zone_has_terrain_gen\": true,"
            + " \"zone_terrain_gen\": { \"terrain_x_size\": 100, \"terrain_z_size\": 100, \"terrain_min_y\": 0, \"terrain_max_y\": 100, \"terrain_image\": " + heightmap + " },"
            + " \"zone_textures\": [ " + textures + " ], \"zone_terrain_objects\": [], \"zone_prop_info\": [ " + props + " ] }";
    }

    static string Prop(int id, string location, float rotation)
    {
        // The rotation goes into basic_zone_y_rot unconverted. The tests below show which builders
        // read it as radians.
        return "{ \"prop_data\": { \"prop_basic_zone\": { \"basic_zone_spawn_location\": [ " + location + " ], \"basic_zone_template_id\": " + id + ", \"basic_zone_y_rot\": " + rotation + " } } }";
    }

    /// <summary>
    /// Each entry gives a texture id, a low and a high height, two further values and a weight
    /// factor. Its weight ramps from 0 at the low height to the factor at the high height, as
    /// traced in the splat test.
    /// </summary>
    const string TwoLayers = "[ 101, 0, 100, 1, 1, 1 ], [ 101, 50, 100, 1, 1, 0.5 ]";

    /// <summary>
    /// The placeholder Resources, the files of tests/Data and the given ones, in a folder of this
    /// test's that RESOURCES_ROOT then names.
    /// </summary>
    void OwnResources(params (string path, string text)[] files)
    {
        // Each test writes into its own ServerData folder, so files added here don't leak into
        // other tests.
        string root = Path.Combine(ServerData, "Resources");
        foreach (string source in new[] { Path.Combine(Repository, "Assets", "Resources"), Path.Combine(Repository, "tests", "Data") })
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(root, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Overwrites are allowed because tests/Data is copied after Assets/Resources and
                // replaces any file with the same path.
                File.Copy(file, target, true);
            }
        }
        foreach ((string path, string text) in files)
        {
            // Given paths have no extension, for example "CZONE/2" becomes CZONE/2.json under the
            // root.
            File.WriteAllText(Path.Combine(root, path + ".json"), text);
        }
        Environment.SetEnvironmentVariable("RESOURCES_ROOT", root);
    }

    static void LoadWorld(int zone)
    {
        StartLobby();
        Run("world " + zone, "show");
    }

    static float[,,] Splat(ZoneData zone)
    {
        // Builds a fresh terrain object each call, so two zones can be compared without sharing
        // state.
        TerrainData data = ZoneGenerator.GenerateTerrainFromZone(zone).GetComponent<Terrain>().terrainData;
        return data.GetAlphamaps(0, 0, data.alphamapResolution, data.alphamapResolution);
    }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
    }

    [Fact]
    public void ZoneIsBuiltFromResourcesWithTerrainLayersWaterPropsAndFlattenedCentre()
    {
        LoadWorld(1);
        Terrain terrain = Find<Terrain>("Placeholder Vale Terrain");
        TerrainData data = terrain.terrainData;

        Assert.Equal("Zone", terrain.transform.parent.name);
        AssertNear(new Vector3(-64, 0, -64), terrain.transform.position);
        AssertNear(new Vector3(128, 40, 128), data.size);
        Assert.Equal(513, data.heightmapResolution);
        Assert.Equal(new[] { "101", "102" }, data.terrainLayers.Select(layer => layer.diffuseTexture.name));
        Assert.Equal("Nature/Terrain/Diffuse", terrain.materialTemplate.shader.name);
        // A corner keeps its heightmap value of 128 of 255, while the centre sample is flattened
        // to 0.
        Assert.Equal(128f / 255f, data.GetHeights(0, 0, 1, 1)[0, 0], 3);
        Assert.Equal(0f, data.GetHeights(256, 256, 1, 1)[0, 0]);
        float height = 128f / 255f * 40f;
        // Worked example: 128/255 × 40 ≈ 20.08 units, so upper ≈ (20.08 − 10)/30 × 0.8 ≈ 0.269.
        // Normalising with a lower weight of 1 gives about 0.788 and 0.212.
        float upper = (height - 10f) / 30f * 0.8f;
        float[,,] splat = data.GetAlphamaps(0, 0, 1, 1);
        Assert.Equal((1f / (1f + upper), upper / (1f + upper)), (splat[0, 0, 0], splat[0, 0, 1]), new Tolerance());

        GameObject water = terrain.transform.GetChild(0).gameObject;
        Assert.True(water.GetComponent<BoxCollider>().isTrigger);
        Assert.Equal(2, water.layer);
        Material waterMaterial = water.GetComponent<MeshRenderer>().materials[0];
        // Water gets a trigger collider on layer 2 and a half-transparent leaves-shader material.
        // Its scale covers the 128-unit terrain and is 30 high.
        Assert.Equal(("Nature/Tree Creator Leaves", new Color(0.2f, 0.4f, 0.6f, 0.5f), new Vector2(100, 100)), (waterMaterial.shader.name, waterMaterial.color, waterMaterial.mainTextureScale));
        AssertNear(new Vector3(128, 30, 128), water.transform.localScale);
        AssertNear(Vector3.zero, water.transform.position);

        Transform tower = Find<Transform>("Watchtower");
        Assert.Equal("Zone", tower.parent.name);
        AssertNear(new Vector3(10, 0, 5), tower.position);
        // Zone 1's prop rotation becomes 0.5 radians in degrees.
        Assert.Equal(0.5f * Mathf.Rad2Deg, tower.eulerAngles.y, 3);
    }

    [Fact]
    public void SplatWeightsRampBetweenEachLayersHeightsAndAreNormalised()
    {
        OwnResources();
        ZoneData zone = JsonConvert.DeserializeObject<ZoneData>(Zone(50, TwoLayers, ""));
        GameObject terrainObject = ZoneGenerator.GenerateTerrainFromZone(zone);
        TerrainData data = terrainObject.GetComponent<Terrain>().terrainData;
        float[,,] splat = data.GetAlphamaps(0, 0, 512, 512);

        // At x = 0 the height is 0, so both ramps give 0 and the weights stay zero instead of
        // being normalised.
        Assert.Equal((0f, 0f), (splat[0, 0, 0], splat[0, 0, 1]));
        Assert.True(data.GetInterpolatedHeight(64 / 511f, 0) < 50f);
        // Below 50 only the first layer has weight, so normalising makes it exactly 1.
        Assert.Equal((1f, 0f), (splat[0, 64, 0], splat[0, 64, 1]));
        float height = data.GetInterpolatedHeight(255 / 511f, 0);
        // Near the middle the height is about 93, so lower ≈ 0.93 and upper ≈ 0.43, which
        // normalise to about 0.68 and 0.32.
        float lower = height / 100f;
        float upper = (height - 50f) / 50f * 0.5f;
        Assert.Equal((lower / (lower + upper), upper / (lower + upper)), (splat[0, 255, 0], splat[0, 255, 1]), new Tolerance());
    }

    [Fact]
    public void SkippedTextureEntriesLeaveTheOtherLayersTheirOwnHeights()
    {
        OwnResources();
        float[,,] expected = Splat(JsonConvert.DeserializeObject<ZoneData>(Zone(50, TwoLayers, "")));
        // The two entries placed ahead of TwoLayers are skipped. Each remaining layer must still
        // take its heights from its own entry, not from the skipped one's position.
        ZoneData zone = JsonConvert.DeserializeObject<ZoneData>(Zone(50, "[ 999, 0, 1, 1, 1, 1 ], [ 101, 0, 1, 1, 1 ], " + TwoLayers, ""));

        Assert.Equal(2, ZoneGenerator.GenerateTerrainFromZone(zone).GetComponent<Terrain>().terrainData.terrainLayers.Length);
        Assert.Equal(expected, Splat(zone));
    }

    [Fact]
    public void TerrainFromZoneIsNullBareOrBlankWhenPartsAreMissing()
    {
        OwnResources();
        ZoneData noTerrain = JsonConvert.DeserializeObject<ZoneData>(Zone(50, TwoLayers, ""));
        // Without terrain generation no object is built at all.
        noTerrain.zone_has_terrain_gen = false;
        Assert.Null(ZoneGenerator.GenerateTerrainFromZone(noTerrain));

        // An unresolved heightmap still gives a named terrain, but one with no layers.
        GameObject bare = ZoneGenerator.GenerateTerrainFromZone(JsonConvert.DeserializeObject<ZoneData>(Zone(50, TwoLayers, "", 999)));
        Assert.Equal("Ridge_Terrain", bare.name);
        Assert.Empty(bare.GetComponent<Terrain>().terrainData.terrainLayers);

        // When no texture entry survives, only a blank object without a Terrain is made.
        GameObject blank = ZoneGenerator.GenerateTerrainFromZone(JsonConvert.DeserializeObject<ZoneData>(Zone(50, "[ 999, 0, 1, 1, 1, 1 ]", "")));
        Assert.Equal("BlankTerrain", blank.name);
        Assert.Null(blank.GetComponent<Terrain>());
    }

    [Fact]
    public void TerraformFlattensUnderTheZoneCentreAndStopsAtTheFarEdge()
    {
        OwnResources(("CZONE/2", Zone(100, TwoLayers, "")));
        LoadWorld(2);
        float[,] heights = Find<Terrain>("Ridge Terrain").terrainData.GetHeights(0, 0, 513, 513);

        // Samples are [row, column]. Rows 128 to 383 at column 300 are flattened and rows 127 and
        // 384 are not, which marks the edge.
        Assert.Equal((0f, 0f, 0f), (heights[128, 256], heights[383, 300], heights[256, 400]));
        Assert.True(heights[256, 255] > 0f);
        Assert.True(heights[127, 300] > 0f);
        Assert.True(heights[384, 300] > 0f);

        // A second generator placed 300 units away with the same zone id and applyTerraform must
        // flatten its own terrain after one frame too.
        ZoneGenerator other = new GameObject("Other Zone", typeof(ZoneGenerator)).GetComponent<ZoneGenerator>();
        other.transform.position = new Vector3(300, 0, 0);
        (other.loadID, other.applyTerraform) = (2, true);
        Frames(1);
        Assert.Equal(0f, other.GetComponentInChildren<Terrain>().terrainData.GetHeights(0, 0, 513, 513)[256, 400]);
    }

    [Fact]
    public void PropsTurnFromRadiansAndAnUnresolvedOneIsSkipped()
    {
        // The tower's spawn y of 7 is dropped to 0, and a rotation of 1 becomes Rad2Deg degrees.
        OwnResources(("CZONE/2", Zone(50, TwoLayers, Prop(9999, "1, 0, 1", 0) + ", " + Prop(3000, "10, 7, 5", 1))));
        string printed = Capture(() => LoadWorld(2));

        Assert.Contains("NO PROP FOUND FOR ID: 9999", printed);
        Transform tower = Find<Transform>("Watchtower");
        Assert.Equal("Zone", tower.parent.name);
        AssertNear(new Vector3(10, 0, 5), tower.position);
        Assert.Equal(Mathf.Rad2Deg, tower.eulerAngles.y, 3);
    }

    [Fact]
    public void TerrainObjectsAreScatteredOnTheTerrainAndPropsPlaced()
    {
        LoadWorld(1);
        ZoneGenerator generator = Find<ZoneGenerator>("Zone");
        ZoneData zone = Find<GameLoader>("AssetData").Zones[1];
        // An unresolved prop is prepended to show that it doesn't stop the props after it from
        // being placed.
        zone.zone_prop_info = zone.zone_prop_info.Prepend(JsonConvert.DeserializeObject<ZonePropInfo>(Prop(9999, "1, 0, 1", 0))).ToArray();
        generator.GenerateTerrainObjects(zone, generator.transform);
        Terrain terrain = Find<Terrain>("Placeholder Vale Terrain");

        GameObject[] boulders = Active("Boulder");
        Assert.Equal(2, boulders.Length);
        foreach (GameObject boulder in boulders)
        {
            Vector3 position = boulder.transform.position;
            Assert.Equal("Zone", boulder.transform.parent.name);
            Assert.InRange(position.x, 0f, 128f);
            Assert.InRange(position.z, 0f, 128f);
            // Each boulder sits on the terrain surface at its own x and z.
            Assert.Equal(terrain.SampleHeight(position), position.y, 3);
        }
        Transform tower = Active("Watchtower").Last().transform;
        AssertNear(new Vector3(10, 0, 5), tower.position);
        // Placed through GenerateTerrainObjects, the tower gets the radians converted plus a
        // further 180 degrees.
        Assert.Equal(0.5f * Mathf.Rad2Deg + 180f, tower.eulerAngles.y, 3);
    }

    [Fact]
    public void AssemblerBuildsStaticsStructuresItemsAndRunesFromTheirFiles()
    {
        // RENDER/22 is RENDER/21 without render_has_loc. A static using it stays at the origin, so
        // the location is applied only with that key.
        OwnResources(("RENDER/22", File.ReadAllText(Path.Combine(Repository, "Assets", "Resources", "RENDER", "21.json")).Replace("\"render_has_loc\": 1,", "")),
            ("COBJECTS/STATIC/2002", "{ \"obj_name\": \"Pebble\", \"obj_scale\": [ 1, 1, 1 ], \"obj_render_object\": 22, \"obj_icon\": 0, \"static_collision_detect\": false }"));
        AssertNear(Vector3.zero, Assembler.CreateStatic("2002").transform.position);

        GameObject boulder = Assembler.CreateStatic("2000");
        Assert.Equal(("Boulder", 4, 6), (boulder.name, boulder.GetComponent<MeshFilter>().mesh.vertices.Length, boulder.GetComponent<MeshFilter>().mesh.triangles.Length));
        AssertNear(new Vector3(10, 0, 5), boulder.transform.position);
        // The child render object is offset from the static's own position, (10,0,5) to (11,2,5).
        AssertNear(new Vector3(11, 2, 5), boulder.transform.GetChild(0).position);
        Assert.Empty(boulder.GetComponentsInChildren<MeshCollider>());

        GameObject tower = Assembler.CreateStructure("3000");
        Transform level = tower.transform.GetChild(0);
        Assert.Equal(("Watchtower", "30", "31"), (tower.name, level.name, level.GetChild(0).name));
        AssertNear(new Vector3(0, 4, 0), level.GetChild(0).position);
        // Assembler structures get a convex collider that shares the filter's mesh.
        Assert.True(level.GetComponent<MeshCollider>().convex);
        Assert.Same(level.GetComponent<MeshFilter>().mesh, level.GetComponent<MeshCollider>().sharedMesh);

        GameObject sword = Assembler.CreateItem("4000");
        Assert.Equal("Short Sword", sword.name);
        AssertNear(new Vector3(0, 1, 0), sword.transform.position);

        Assembler.RuneFile rune = Assembler.GetRuneJson("5000");
        Assert.Equal(("Human Male", "Character", "Male", 1), (rune.obj_name, rune.rune_type, rune.rune_sub_type, rune.rune_skeleton));
        Assert.Equal(new[] { 40 }, rune.rune_body_parts);

        Assert.Null(Assembler.CreateStatic("9999"));
        Assert.Null(Assembler.CreateItem("9999"));
    }

    [Fact]
    public void OnlyAlphaPicksTheLeavesShaderAndAMissingTextureLeavesNone()
    {
        // Both material builders must agree. Only the exact uppercase "ALPHA" picks the leaves
        // shader, and a texture id that doesn't resolve leaves mainTexture null.
        foreach (Func<int, string, Material> getMaterial in new Func<int, string, Material>[] { Assembler.GetMaterial, StructureCache.GetMaterial })
        {
            Material leaves = getMaterial(103, "ALPHA");
            Assert.Equal(("Nature/Tree Creator Leaves", "103", TextureWrapMode.Repeat), (leaves.shader.name, leaves.mainTexture.name, leaves.mainTexture.wrapMode));
            Assert.Equal("Mobile/Diffuse", getMaterial(103, "alpha").shader.name);
            Material missing = getMaterial(999, null);
            Assert.Equal(("Mobile/Diffuse", null), (missing.shader.name, missing.mainTexture));
        }
    }

    [Fact]
    public void TrianglesPastTheVerticesAreRefused()
    {
        OwnResources(("COBJECTS/STATIC/2001", "{ \"obj_name\": \"Broken\", \"obj_scale\": [ 1, 1, 1 ], \"obj_render_object\": 20, \"obj_icon\": 0, \"static_collision_detect\": false }"),
            ("MESH/1", "{ \"mesh_start_point\": [ 0, 0, 0 ], \"mesh_end_point\": [ 0, 0, 0 ], \"mesh_ref_point\": [ 0, 0, 0 ], \"mesh_distance\": 0, \"mesh_vertices\": [ [ 0, 0, 0 ], [ 1, 0, 0 ] ], \"mesh_normals\": [], \"mesh_uv\": [], \"mesh_indices\": [ 0, 1, 2 ], \"mesh_extra_indices\": [] }"));
        GameObject broken = null;
        string printed = Capture(() => broken = Assembler.CreateStatic("2001"));

        Assert.Contains("Failed setting triangles", printed);
        Assert.Equal(2, broken.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Empty(broken.GetComponent<MeshFilter>().mesh.triangles);
    }

    [Fact]
    public void StructureCacheBuildsFromTheLoadedTablesWithCollidersAndOneLod()
    {
        LoadWorld(1);
        GameObject tower = StructureCache.CreateStructure("3000");
        Transform level = tower.transform.GetChild(0);
        Assert.Equal(("Watchtower", "30", "31"), (tower.name, level.name, level.GetChild(0).name));
        AssertNear(new Vector3(0, 4, 0), level.GetChild(0).position);
        // Unlike the Assembler, StructureCache colliders are not convex, and children get
        // colliders as well.
        Assert.Equal((false, false), (level.GetComponent<MeshCollider>().convex, level.GetChild(0).GetComponent<MeshCollider>().convex));
        LODGroup lod = tower.GetComponent<LODGroup>();
        Assert.Equal((400f, LODFadeMode.None), (lod.size, lod.fadeMode));
        // The first LOD level holds both renderers and the second holds none.
        Assert.Equal(new[] { 2, 0 }, lod.GetLODs().Select(entry => entry.renderers.Length));

        GameObject boulder = StructureCache.CreateStatic("2000");
        Assert.Equal(("Boulder", 6), (boulder.name, boulder.GetComponent<MeshFilter>().mesh.triangles.Length));
        AssertNear(new Vector3(10, 0, 5), boulder.transform.position);
        AssertNear(new Vector3(11, 2, 5), boulder.transform.GetChild(0).position);
        Assert.NotNull(boulder.transform.GetChild(0).GetComponent<MeshCollider>());
        Assert.Equal(2, boulder.GetComponent<LODGroup>().GetLODs()[0].renderers.Length);

        Assert.Null(StructureCache.CreateStructure("9999"));
        Assert.Null(StructureCache.CreateStatic("9999"));
    }

    [Fact]
    public void ZoneCacheBuildsTheZoneOrLogsWhatIsMissing()
    {
        OwnResources(("CZONE/2", Zone(50, TwoLayers, Prop(9999, "1, 0, 1", 0))));
        LoadWorld(1);
        ZoneCache cache = new GameObject("ZoneCache", typeof(ZoneCache)).GetComponent<ZoneCache>();

        Assert.Equal("Placeholder Vale", cache.CreateZone(1).name);
        Transform tower = Active("Watchtower").Last().transform;
        AssertNear(new Vector3(10, 0, 5), tower.position);
        // Through ZoneCache the prop rotation of 0.5 is used as degrees, not converted from
        // radians.
        Assert.Equal(0.5f, tower.eulerAngles.y, 3);

        // Zone 2's prop 9999 resolves to no file, so the whole zone comes back null. A zone id
        // with no file is logged separately.
        Assert.Contains("No Structure or Static File For: 9999", Capture(() => Assert.Null(cache.CreateZone(2))));
        Assert.Contains("No zoneFile Found", Capture(() => Assert.Null(cache.CreateZone(42))));
    }

    [Fact]
    public void LocalPlayersCameraOrbitsAndZoomsWithinItsLimits()
    {
        LoadWorld(1);
        Run("orbit 1 0.5", "zoom 1");
        Transform camera = Camera.main.transform;
        // After orbit and zoom the camera sits 2 units back along its rotation.
        AssertNear(new Vector3(15, 2, 0), camera.eulerAngles);
        AssertNear(Quaternion.Euler(15, 2, 0) * new Vector3(0, 0, -2), camera.position);

        Run("orbit 0 -100", "zoom -10");
        // A large downward orbit stops pitch at 60, and zoom -10 stops the distance at 10.
        AssertNear(new Vector3(60, 2, 0), camera.eulerAngles);
        AssertNear(Quaternion.Euler(60, 2, 0) * new Vector3(0, 0, -10), camera.position);

        // Once it is no longer the local player, the camera ignores orbit and zoom input.
        Find<ThirdPersonCamera>("Player").isLocalPlayer = false;
        Run("orbit 5 5", "zoom 1");
        AssertNear(new Vector3(60, 2, 0), camera.eulerAngles);
    }

    [Fact]
    public void ScrollingTextureOffsetGrowsByRateTimesTime()
    {
        LoadWorld(1);
        Material material = Find<MeshRenderer>("ScrollingSurface").materials[0];
        Vector2 before = material.GetTextureOffset("_MainTex");
        // Ten frames of 0.1 s make one second, which must add exactly 1 to the x offset and leave
        // y at 0.
        Frames(10, 0.1f);

        Assert.Equal(before.x + 1f, material.GetTextureOffset("_MainTex").x, 3);
        Assert.Equal(0f, material.GetTextureOffset("_MainTex").y);
    }

    /// <summary>
    /// Compares float pairs to three decimals.
    /// </summary>
    class Tolerance : System.Collections.Generic.IEqualityComparer<(float, float)>
    {
        public bool Equals((float, float) a, (float, float) b)
        {
            return Math.Abs(a.Item1 - b.Item1) < 1e-3 && Math.Abs(a.Item2 - b.Item2) < 1e-3;
        }

        /// <summary>
        /// Every pair hashes to 0, so collections fall back to Equals and the three-decimal
        /// tolerance decides equality.
        /// </summary>
        public int GetHashCode((float, float) pair)
        {
            return 0;
        }
    }
}
