/*
 * Loads JSON descriptions of game objects from Unity Resources folders and turns them into Unity
 * GameObjects with meshes, materials and, for structures, colliders. Each Get…Json method reads
 * one kind of file into a plain data class, and the Create methods chain these together. A static,
 * item or structure file names a render file, and a render file names a mesh ID, a texture ID and
 * child render IDs. Each mesh file supplies vertices, indices, UVs and normals, and GetMaterial
 * turns a texture ID plus transparency flag into a material. A missing file comes back as a
 * default-filled object, not null, so the Create methods check render_has_texture_set before
 * building anything.
 */
using UnityEngine;                                // Core Unity engine functionality
using System.Collections.Generic;               // For List<>, Dictionary<> etc.
using Newtonsoft.Json.Linq;                     // For handling JSON objects and arrays

// This class reads JSON files (exported from Shadowbane Engine Editor) and builds 3D objects from them
class ShadowbaneAssembler : MonoBehaviour
{
    public string fileName;  // Filename for debug/testing in the editor

    /// <summary>
    /// Start has no body, so the component does no work on its own; the static loaders and Create
    /// methods are called directly.
    /// </summary>
    public void Start() { }

    // ========== RENDER FILE ==========
    // Loads the main render info for an object, including position, scale, textures, children, etc.
    public class RenderFile
    {
        public bool template_has_mesh;                  // Does the object have a mesh?
        /// <summary>
        /// Filled only when template_has_mesh is true; otherwise it stays 0, and the Create methods
        /// still pass it to GetMeshJson as the ID "0".
        /// </summary>
        public int polymesh_id;                         // Mesh ID
        public Vector3 render_scale;                    // Overall scale of the object
        /// <summary>
        /// Stays Vector3.zero when the file has no location; for children, the Create methods add
        /// it to the parent's render_loc.
        /// </summary>
        public Vector3 render_loc;                      // Position in world
        /// <summary>
        /// Null on a RenderFile built for a missing file, because only a parsed file gets a list;
        /// the Create methods read it only after the texture check passes.
        /// </summary>
        public List<int> render_children;               // IDs of child objects
        public bool render_has_texture_set;             // Does it have a texture set?
        public int texture_id;                          // The main texture ID
        /// <summary>
        /// Compared in GetMaterial against the exact string "ALPHA"; null when the texture data is
        /// absent.
        /// </summary>
        public string texture_transparent;              // Is the mesh transparent?
        public bool render_collides;                    // Does this part have physics?
        public string render_target_bone;               // What bone is this attached to?
    }

    // Loads a render file from JSON and fills in all its details
    public static RenderFile GetRenderJson(string fileID)
    {
        // Resources.Load takes a path relative to a Resources folder with no file extension, so
        // fileID is a bare name.
        TextAsset jsonFile = Resources.Load("RENDER/" + fileID) as TextAsset; // Look for file in project
        // A missing file yields a default RenderFile, with flags false, IDs 0, vectors zero, and
        // lists and strings null; callers rely on render_has_texture_set being false to skip it.
        if (jsonFile == null)
            return new RenderFile(); // Skip missing file

        // Parse throws on malformed JSON, and nothing in this method catches it, so the exception
        // reaches the caller.
        JObject json = JObject.Parse(jsonFile.text);
        RenderFile renderObject = new RenderFile();

        // --- Mesh & transform data ---
        renderObject.template_has_mesh = (bool)json["render_template"]["template_has_mesh"];
        if (renderObject.template_has_mesh)
        {
            // Only the first mesh_set entry is read; any further entries are ignored.
            renderObject.polymesh_id = (int)json["render_template"]["template_mesh"]["mesh_set"][0]["polymesh_id"];
        }

        renderObject.render_scale = new Vector3( // Applies the overall object scale
            (float)json["render_scale"][0],
            (float)json["render_scale"][1],
            (float)json["render_scale"][2]);

        // The nullable cast gives null when render_has_loc is absent, and null == 1 is false, so a
        // missing key leaves render_loc at Vector3.zero instead of throwing.
        if ((int?)json["render_has_loc"] == 1) // Only set position if exists
            renderObject.render_loc = new Vector3(
                (float)json["render_loc"][0],
                (float)json["render_loc"][1],
                (float)json["render_loc"][2]);

        // --- Child objects ---
        JArray children = (JArray)json["render_children"];
        renderObject.render_children = new List<int>();
        // Each child is a bare integer render ID, which the Create methods later pass back into
        // GetRenderJson.
        foreach (var child in children)
            renderObject.render_children.Add((int)child);

        // --- Texture data ---
        renderObject.render_has_texture_set = (bool)json["render_has_texture_set"];
        // The && chain stops at the first false test, so texture_data is only indexed when the
        // flag is set. If the flag is true but either key is missing, texture_id stays 0 and
        // texture_transparent stays null while the flag stays true, so callers still build with
        // texture "0".
        if (renderObject.render_has_texture_set &&
            json["render_texture_set"][0]["texture_data"]["texture_id"] != null &&
            json["render_texture_set"][0]["texture_data"]["texture_transparent"] != null)
        {
            renderObject.texture_id = (int)json["render_texture_set"][0]["texture_data"]["texture_id"];
            renderObject.texture_transparent = (string)json["render_texture_set"][0]["texture_data"]["texture_transparent"];
        }

        renderObject.render_collides = (bool)json["render_collides"];
        renderObject.render_target_bone = (string)json["render_target_bone"];
        return renderObject; // All done
    }

    // ========== RUNE FILE ==========
    // Holds info for a character's visible parts, like body, hair, beard, and what skeleton they use.
    public class RuneFile
    {
        public string obj_name;
        public string rune_type;        // Character, Monster, etc.
        public string rune_sub_type;    // Male, Female, etc.
        public int rune_skeleton;
        public List<int> rune_body_parts;
        public List<int> rune_hair;
        public List<int> rune_beard;
    }

    /// <summary>
    /// Project-relative folder path ending in a slash, so a file name can be appended directly.
    /// </summary>
    public static string ARCANE_DUMP = "Assets/ARCANE_DUMP/";

    // Loads rune (character part) info from a JSON file
    public static RuneFile GetRuneJson(string fileID)
    {
        // Rune files sit under COBJECTS/RUNE inside a Resources folder; a missing file returns an
        // empty RuneFile with null lists and strings.
        TextAsset runeFile = Resources.Load("COBJECTS/RUNE/" + fileID) as TextAsset;
        if (runeFile == null)
            return new RuneFile();

        JObject json = JObject.Parse(runeFile.text);
        RuneFile runeObject = new RuneFile();

        runeObject.obj_name = (string)json["obj_name"];
        runeObject.rune_type = (string)json["rune_type"];
        runeObject.rune_sub_type = (string)json["rune_sub_type"];
        // The int casts expect each key to be present with a numeric value; a missing key makes
        // the cast throw.
        runeObject.rune_skeleton = (int)json["rune_skeleton"];

        JArray bodyParts = (JArray)json["rune_body_parts"];
        runeObject.rune_body_parts = new List<int>();
        // Body parts are objects whose body_part_render holds a render ID; the foreach casts each
        // element to JObject, so a bare number in this array throws InvalidCastException.
        foreach (JObject part in bodyParts)
            runeObject.rune_body_parts.Add((int)part["body_part_render"]);

        JArray hair = (JArray)json["rune_hair"];
        runeObject.rune_hair = new List<int>();
        // Hair and beard, unlike body parts, are stored as plain integer arrays.
        foreach (var hairItem in hair)
            runeObject.rune_hair.Add((int)hairItem);

        JArray beard = (JArray)json["rune_beard"];
        runeObject.rune_beard = new List<int>();
        foreach (var beardPart in beard)
            runeObject.rune_beard.Add((int)beardPart);

        return runeObject;
    }

    // ========== MESH FILE ==========
    // Stores the actual polygon data: vertices, UVs, indices, normals
    public class MeshFile
    {
        public Vector3 mesh_start_point;        // Bounding box min
        public Vector3 mesh_end_point;          // Bounding box max
        public Vector3 mesh_ref_point;          // Reference point
        public float mesh_distance;
        public List<Vector3> mesh_vertices;     // Vertex positions
        public List<Vector3> mesh_normals;      // Vertex normals
        public List<Vector2> mesh_uv;           // UV coordinates
        public List<int> mesh_indices;          // Triangle indices
        /// <summary>
        /// One list per entry of the file's mesh_extra_indices array, taken from that entry's third
        /// element.
        /// </summary>
        public List<List<int>> mesh_extra_indices; // Extra mesh data, if any
    }

    // Loads a mesh (vertices/triangles/UVs/etc) from JSON
    public static MeshFile GetMeshJson(string fileID)
    {
        // A missing mesh file gives a MeshFile whose lists are null, so any ToArray call the
        // Create methods make on it throws.
        TextAsset meshFile = Resources.Load("MESH/" + fileID) as TextAsset;
        if (meshFile == null)
            return new MeshFile();
        JObject json = JObject.Parse(meshFile.text);
        MeshFile meshObject = new MeshFile();

        // Each array is fetched once and walked below; a missing key gives a null array, and the
        // matching foreach then throws.
        JArray vertices = (JArray)json["mesh_vertices"];
        JArray indices = (JArray)json["mesh_indices"];
        JArray extraIndices = (JArray)json["mesh_extra_indices"];
        JArray normals = (JArray)json["mesh_normals"];
        JArray uvs = (JArray)json["mesh_uv"];

        // Always convert as Vector3/Vector2 for Unity
        meshObject.mesh_start_point = new Vector3((float)json["mesh_start_point"][0], (float)json["mesh_start_point"][1], (float)json["mesh_start_point"][2]);
        meshObject.mesh_end_point =  new Vector3((float)json["mesh_end_point"][0], (float)json["mesh_end_point"][1], (float)json["mesh_end_point"][2]);
        meshObject.mesh_ref_point =  new Vector3((float)json["mesh_ref_point"][0], (float)json["mesh_ref_point"][1], (float)json["mesh_ref_point"][2]);
        meshObject.mesh_distance = (float)json["mesh_distance"];

        // Initialize lists
        meshObject.mesh_indices = new List<int>();
        meshObject.mesh_vertices = new List<Vector3>();
        meshObject.mesh_normals = new List<Vector3>();
        meshObject.mesh_uv = new List<Vector2>();

        // Lists keep file order, and position i in the vertex, normal and UV lists refers to the
        // same vertex, which is how Unity pairs them when the arrays are assigned.
        foreach (var uv in uvs)
            meshObject.mesh_uv.Add(new Vector2((float)uv[0], (float)uv[1]));
        // Indices are read as one flat list; Unity takes them three at a time, so entries 0, 1 and
        // 2 form the first triangle and the count must be a multiple of three.
        foreach (var index in indices)
            meshObject.mesh_indices.Add((int)index);

        // Extra index sets
        meshObject.mesh_extra_indices = new List<List<int>>();
        // Each entry is itself an array, and only its element at position 2, an array of integers,
        // is kept, so an entry [a, b, [4, 5, 6]] adds the list 4, 5, 6.
        foreach (JArray indexList in extraIndices)
        {
            List<int> mesh_extra = new List<int>();
            foreach (var innerIndex in (JArray)indexList[2])
                mesh_extra.Add((int)innerIndex);
            meshObject.mesh_extra_indices.Add(mesh_extra);
        }

        foreach (var vertex in vertices)
            meshObject.mesh_vertices.Add(new Vector3((float)vertex[0], (float)vertex[1], (float)vertex[2]));
        foreach (var normal in normals)
            meshObject.mesh_normals.Add(new Vector3((float)normal[0], (float)normal[1], (float)normal[2]));

        return meshObject;
    }

    // ========== STRUCTURE FILE ==========
    // Object with possible levels (1-3). Example: multi-level buildings.
    public class StructureFile
    {
        public string obj_name;
        public Vector3 obj_scale;
        public int obj_render_object;
        public int obj_icon;
        /// <summary>
        /// Each entry is a render ID, one per level, which CreateStructure loads as its own render
        /// file.
        /// </summary>
        public List<int> structure_levels;
        public int asset_structure_template_id;
    }

    // Loads a structure (like a building) from JSON
    public static StructureFile GetStructureJson(string fileID)
    {
        // Looks under COBJECTS/STRUCTURE first and falls back to COBJECTS/ASSETSTRUCTURE, so an ID
        // present in both folders resolves to the STRUCTURE file.
        TextAsset structureFile = Resources.Load("COBJECTS/STRUCTURE/" + fileID) as TextAsset;
        if (structureFile == null)
            structureFile = Resources.Load("COBJECTS/ASSETSTRUCTURE/" + fileID) as TextAsset;
        if (structureFile == null)
            return new StructureFile();

        JObject json = JObject.Parse(structureFile.text);
        StructureFile structure = new StructureFile();

        // The list is created before parsing, so a parsed structure with an empty levels array
        // still has a non-null, empty list.
        structure.structure_levels = new List<int>();
        structure.obj_name = (string)json["obj_name"];
        structure.obj_scale = new Vector3((float)json["obj_scale"][0], (float)json["obj_scale"][1], (float)json["obj_scale"][2]);
        structure.obj_render_object = (int)json["obj_render_object"];
        structure.obj_icon = (int)json["obj_icon"];
        foreach (JObject level in (JArray)json["structure_levels"])
        {
            structure.structure_levels.Add((int)level["level_value"]);
        }
        // Template id, only present on asset structures
        if (json["asset_structure_template_id"] != null)
            structure.asset_structure_template_id = (int)json["asset_structure_template_id"];
        return structure;
    }

    // ========== STATIC FILE ==========
    // Things like rocks or trees
    public class StaticFile
    {
        /// <summary>
        /// Set from the requested ID on success, and 0 when the file is missing.
        /// </summary>
        public int fileId;
        public string obj_name;
        public Vector3 obj_scale;
        public int obj_render_object;
        public int obj_icon;
        public bool static_collision_detect;
    }
    public static StaticFile GetStaticJson(string fileID)
    {
        TextAsset staticFile = Resources.Load("COBJECTS/STATIC/" + fileID) as TextAsset;
        if (staticFile == null)
        {
            Debug.Log("File Not Found");
            // A missing file logs a message and returns a StaticFile whose other fields are
            // defaults, including obj_render_object 0.
            return new StaticFile { fileId = 0 };
        }
            
        JObject json = JObject.Parse(staticFile.text);
        // Convert.ToInt32 parses the ID string, so a non-numeric fileID throws FormatException
        // even after its file has loaded.
        StaticFile staticObject = new StaticFile
        {
            fileId = System.Convert.ToInt32(fileID),
            obj_name = (string)json["obj_name"],
            obj_scale = new Vector3((float)json["obj_scale"][0], (float)json["obj_scale"][1], (float)json["obj_scale"][2]),
            obj_render_object = (int)json["obj_render_object"],
            obj_icon = (int)json["obj_icon"],
            static_collision_detect = (bool)json["static_collision_detect"]
        };
        return staticObject;
    }

    // ========== ITEM FILE ==========
    // Items in the world (weapons, potions, etc)
    public class ItemFile
    {
        public string obj_name;
        public Vector3 obj_scale;
        public int obj_render_object;
        public int obj_icon;
    }
    public static ItemFile GetItemJson(string fileID)
    {
        // Same shape as the static loader without fileId or the collision flag; a missing file
        // returns an ItemFile with default fields.
        TextAsset itemFile = Resources.Load("COBJECTS/ITEM/" + fileID) as TextAsset;
        if (itemFile == null)
            return new ItemFile();
        JObject json = JObject.Parse(itemFile.text);
        ItemFile itemObject = new ItemFile
        {
            obj_name = (string)json["obj_name"],
            obj_scale = new Vector3((float)json["obj_scale"][0], (float)json["obj_scale"][1], (float)json["obj_scale"][2]),
            obj_render_object = (int)json["obj_render_object"],
            obj_icon = (int)json["obj_icon"]
        };
        return itemObject;
    }

    // ========== SKELETON FILE ==========
    // Placeholder for bone structure data of animated meshes
    public class SkeletonFile
    {
    }

    // ========== OBJECT CREATION ==========
    // These functions actually make 3D objects out of the data above!

    // Makes a static/object like a rock or tree
    public static GameObject CreateStatic(string filePath)
    {
        // Data flows from the static file to its render object, then to that render's mesh and
        // texture, and then to one level of child renders; grandchildren named in a child's
        // render_children are not visited.
        StaticFile staticObject = GetStaticJson(filePath);
        if (staticObject == null)
            return null;
        RenderFile renderObject = GetRenderJson(staticObject.obj_render_object.ToString());
        // A missing render file, or one without textures, stops here with null before any
        // GameObject is created.
        if (!renderObject.render_has_texture_set)
            return null;
        GameObject gameObject = new GameObject(staticObject.obj_name);
        // Only this: just display the mesh, no colliders!
        gameObject.AddComponent<MeshFilter>();
        gameObject.AddComponent<MeshRenderer>();
        MeshFile meshObject = GetMeshJson(renderObject.polymesh_id.ToString());
        Mesh mesh = new Mesh();
        gameObject.GetComponent<MeshFilter>().mesh = mesh;
        // Vertices go in before triangles because Unity checks triangle indices against the
        // current vertex count when triangles are assigned.
        mesh.vertices = meshObject.mesh_vertices.ToArray();
        mesh.triangles = meshObject.mesh_indices.ToArray();
        mesh.uv = meshObject.mesh_uv.ToArray();
        mesh.normals = meshObject.mesh_normals.ToArray();
        gameObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(renderObject.texture_id, renderObject.texture_transparent) };
        // Position comes straight from render_loc, which is zero when the render file has no
        // location.
        gameObject.transform.position = renderObject.render_loc;
        // Add child meshes
        foreach (int child in renderObject.render_children)
        {
            RenderFile childRender = GetRenderJson(child.ToString());
            // The child's mesh is loaded before its texture check, so an untextured child still
            // costs a mesh file read.
            MeshFile childMeshObject = GetMeshJson(childRender.polymesh_id.ToString());
            if (!childRender.render_has_texture_set)
                continue;
            // Children are named by their render ID.
            GameObject childObject = new GameObject(child.ToString());
            childObject.AddComponent<MeshFilter>();
            childObject.AddComponent<MeshRenderer>();
            Mesh childMesh = new Mesh();
            childObject.GetComponent<MeshFilter>().mesh = childMesh;
            childMesh.vertices = childMeshObject.mesh_vertices.ToArray();
            childMesh.triangles = childMeshObject.mesh_indices.ToArray();
            childMesh.uv = childMeshObject.mesh_uv.ToArray();
            childMesh.normals = childMeshObject.mesh_normals.ToArray();
            childObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(childRender.texture_id, childRender.texture_transparent) };
            // Child offsets are added to the parent's render_loc to give a world position, so
            // parent (1, 0, 2) plus child (0, 3, 0) gives (1, 3, 2); assigning transform.parent
            // afterward keeps that world position.
            childObject.transform.position = renderObject.render_loc + childRender.render_loc;
            childObject.transform.parent = gameObject.transform;
        }
        return gameObject;
    }

    // Makes a static structure like a building or a monument
    public static GameObject CreateStructure(string filePath)
    {
        StructureFile structureObject = GetStructureJson(filePath);
        if (structureObject == null)
            return null;
        // The root holds no mesh; it only groups one child GameObject per level.
        GameObject gameObject = new GameObject(structureObject.obj_name);

        // Handle multi-level structures (1-3 levels for some objects)
        if (structureObject.structure_levels == null)
        {
            // Destroy is Unity's deferred removal, so the object lingers until the end of the
            // frame, but nothing is returned for it.
            Destroy(gameObject);
            return null;
        }
        foreach (int level in structureObject.structure_levels)
        {
            // Level objects are named by their render ID and get their mesh components before the
            // texture check.
            GameObject levelObject = new GameObject(level.ToString());
            levelObject.AddComponent<MeshFilter>();
            levelObject.AddComponent<MeshRenderer>();
            RenderFile levelRender = GetRenderJson(level.ToString());
            if (!levelRender.render_has_texture_set)
            {
                // Untextured levels are removed and skipped while the remaining levels still
                // build, so a structure can come back with fewer levels or none.
                Destroy(levelObject);
                continue;
            }
            MeshFile levelMeshObject = GetMeshJson(levelRender.polymesh_id.ToString());

            // Make the main mesh
            Mesh levelMesh = new Mesh();
            levelObject.GetComponent<MeshFilter>().mesh = levelMesh;
            levelMesh.vertices = levelMeshObject.mesh_vertices.ToArray();
            levelMesh.triangles = levelMeshObject.mesh_indices.ToArray();
            levelMesh.uv = levelMeshObject.mesh_uv.ToArray();
            levelMesh.normals = levelMeshObject.mesh_normals.ToArray();
            levelObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(levelRender.texture_id, levelRender.texture_transparent) };
            // Unlike the child objects, this position is the level's own render_loc and is not
            // offset by any parent location.
            levelObject.transform.position = levelRender.render_loc;

            // Handle structure children meshes (with colliders)
            foreach (int child in levelRender.render_children)
            {
                RenderFile childRender = GetRenderJson(child.ToString());
                MeshFile childMeshObject = GetMeshJson(childRender.polymesh_id.ToString());
                if (!childRender.render_has_texture_set)
                    continue;
                GameObject childObject = new GameObject(child.ToString());
                childObject.AddComponent<MeshFilter>();
                childObject.AddComponent<MeshRenderer>();
                Mesh childMesh = new Mesh();
                childObject.GetComponent<MeshFilter>().mesh = childMesh;
                childMesh.vertices = childMeshObject.mesh_vertices.ToArray();
                childMesh.triangles = childMeshObject.mesh_indices.ToArray();
                childMesh.uv = childMeshObject.mesh_uv.ToArray();
                childMesh.normals = childMeshObject.mesh_normals.ToArray();
                childObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(childRender.texture_id, childRender.texture_transparent) };
                // Children are offset from the level's render_loc, then parented to the level so
                // that moving the level moves them too.
                childObject.transform.position = levelRender.render_loc + childRender.render_loc;
                childObject.transform.parent = levelObject.transform;
                // Structure children, unlike static and item children, get convex mesh colliders
                // built from the same Mesh instance they render.
                childObject.AddComponent<MeshCollider>();
                childObject.GetComponent<MeshCollider>().sharedMesh = childMesh;
                childObject.GetComponent<MeshCollider>().convex = true;
            }

            // Add a collider to the level mesh
            levelObject.AddComponent<MeshCollider>();
            // The collider shares the same Mesh instance as the renderer, so later changes to
            // levelMesh affect both.
            levelObject.GetComponent<MeshCollider>().sharedMesh = levelMesh;
            // Convex makes Unity build a convex hull from the mesh rather than colliding against
            // its exact triangles.
            levelObject.GetComponent<MeshCollider>().convex = true;
            // Parenting happens last, after the collider is set up; the level keeps the world
            // position set above.
            levelObject.transform.parent = gameObject.transform;
        }
        return gameObject;
    }

    // Makes a carryable item (like a sword or gold coins)
    public static GameObject CreateItem(string filepath)
    {
        // Items build like statics, but mesh and child construction run inside a try, so a failure
        // there destroys the half-built object and returns null.
        ItemFile itemObject = GetItemJson(filepath);
        if (itemObject == null)
            return null;
        RenderFile renderObject = GetRenderJson(itemObject.obj_render_object.ToString());
        if (renderObject == null)
            return null;
        if (!renderObject.render_has_texture_set)
            return null;
        GameObject gameObject = new GameObject(itemObject.obj_name);
        // The loader calls above stay outside the try, so their exceptions reach the caller.
        try
        {
            gameObject.AddComponent<MeshFilter>();
            gameObject.AddComponent<MeshRenderer>();
            MeshFile meshObject = GetMeshJson(renderObject.polymesh_id.ToString());
            Mesh mesh = new Mesh();
            gameObject.GetComponent<MeshFilter>().mesh = mesh;
            mesh.vertices = meshObject.mesh_vertices.ToArray();
            mesh.triangles = meshObject.mesh_indices.ToArray();
            mesh.uv = meshObject.mesh_uv.ToArray();
            mesh.normals = meshObject.mesh_normals.ToArray();
            gameObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(renderObject.texture_id, renderObject.texture_transparent) };
            gameObject.transform.position = renderObject.render_loc;
            foreach (int child in renderObject.render_children)
            {
                RenderFile childRender = GetRenderJson(child.ToString());
                MeshFile childMeshObject = GetMeshJson(childRender.polymesh_id.ToString());
                if (!childRender.render_has_texture_set)
                    continue;
                GameObject childObject = new GameObject(child.ToString());
                childObject.AddComponent<MeshFilter>();
                childObject.AddComponent<MeshRenderer>();
                Mesh childMesh = new Mesh();
                childObject.GetComponent<MeshFilter>().mesh = childMesh;
                childMesh.vertices = childMeshObject.mesh_vertices.ToArray();
                childMesh.triangles = childMeshObject.mesh_indices.ToArray();
                childMesh.uv = childMeshObject.mesh_uv.ToArray();
                childMesh.normals = childMeshObject.mesh_normals.ToArray();
                childObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(childRender.texture_id, childRender.texture_transparent) };
                childObject.transform.position = renderObject.render_loc + childRender.render_loc;
                childObject.transform.parent = gameObject.transform;
            }
            return gameObject;
        }
        catch (System.Exception)
        {
            // Destroy removes the partly built root, and any children already parented to it go
            // with it.
            Destroy(gameObject);
            return null;
        }
    }

    // Helper to load the right material and check transparency
    public static Material GetMaterial(int textureID, string textureTrans)
    {
        Material material = new Material(Shader.Find("Standard"));
        // Resources.Load returns null when no texture with this ID exists.
        Texture tex = Resources.Load("TEXTURE/" + textureID.ToString()) as Texture;
        // On a missing texture the wrapMode assignment throws NullReferenceException, which the
        // empty catch swallows, leaving the material with a null mainTexture.
        try {
            tex.wrapMode = TextureWrapMode.Repeat;
        } catch { }
        material.mainTexture = tex;
        // Exact, case-sensitive comparison: only "ALPHA" picks the leaves shader, and null or any
        // other value falls through to Mobile/Diffuse.
        if (textureTrans == "ALPHA")
        {
            material.shader = Shader.Find("Nature/Tree Creator Leaves");
        }
        else
        {
            material.shader = Shader.Find("Mobile/Diffuse");
        }
        return material;
    }

    // Helper: converts a float[3] array to Vector3 (use for position or scale)
    static Vector3 ToVec3(float[] arr)
    {
        // Null or short input gives Vector3.zero; elements past index 2 are ignored.
        if (arr == null || arr.Length < 3) return Vector3.zero;
        return new Vector3(arr[0], arr[1], arr[2]);
    }

    // Helper: converts float[3] (Euler angles in radians) to Quaternion
    static Quaternion ToQuat(float[] radArr)
    {
        // Quaternion.Euler takes degrees, so the radians are scaled by Rad2Deg first; for example,
        // (0, π/2, 0) becomes (0, 90, 0), a quarter turn about Y.
        if (radArr == null || radArr.Length < 3) return Quaternion.identity;
        return Quaternion.Euler(new Vector3(radArr[0], radArr[1], radArr[2]) * Mathf.Rad2Deg);
    }
}
