/*
 * Builds Unity GameObject hierarchies from the records held by the GameLoader component on the
 * scene object named "AssetData". CreateStructure makes an empty root with one child per structure
 * level, and CreateStatic makes one object from a single render record. Both take the render
 * record's first mesh-set entry and first texture-set entry, convert the mesh arrays into a Unity
 * Mesh and a material from GetMaterial, and then build the record's children one level deep. Each
 * finishes by passing its root to SetupLod. A failed lookup returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Object = System.Object;
/// <summary>
/// Every member is static and keeps no state between calls; the MonoBehaviour base supplies the
/// static Destroy used below.
/// </summary>
public class StructureCache : MonoBehaviour
{

	/// <summary>
	/// filePath is parsed with Convert.ToInt32 and used as the key into gameLoader.Structures, so a
	/// non-numeric string throws FormatException. Returns null when the key is unknown or the
	/// record has no levels array.
	/// </summary>
	public static GameObject CreateStructure(string filePath)
	{
		GameLoader gameLoader = GameObject.Find("AssetData").GetComponent<GameLoader>();
		if (gameLoader == null)
		{
			Debug.LogError("No Data Found");
			return null;
		}
		// The table's values are class types, so GetValueOrDefault gives null for an unknown id.
		StructureData structureFile = gameLoader.Structures.GetValueOrDefault(System.Convert.ToInt32(filePath));
		if (structureFile == null) {
			return null;
		}
		//This Level
		GameObject structureObj = new GameObject(structureFile.obj_name);
		// The root already exists at this point, so it is destroyed here rather than left behind
		// as an empty object.
		if (structureFile.structure_levels == null) {
			Destroy(structureObj);
			return null;
		}
		// An empty levels array returns a root with no children; SetupLod then finds no renderers
		// and only logs a warning.
		foreach (StructureLevel level in structureFile.structure_levels) {
			GameObject levelObj = new GameObject(level.level_value.ToString());
			levelObj.AddComponent<MeshFilter>();
			levelObj.AddComponent<MeshRenderer>();
			RenderData renderFile = gameLoader.Renders.GetValueOrDefault(level.level_value);
			if (renderFile == null || !renderFile.render_has_texture_set)
			{
				// The level object was created before the check, so it is destroyed here; the
				// remaining levels are still built.
				Destroy(levelObj);	
				continue;
			}
			// Only the first mesh-set entry is built.
			MeshData renderMeshData =
				gameLoader.Meshes.GetValueOrDefault(renderFile.render_template.template_mesh.mesh_set[0].polymesh_id);
			// A new Mesh uses 16-bit indices by default, which limits it to 65535 vertices.
			Mesh renderMesh = new Mesh();
			
			levelObj.GetComponent<MeshFilter>().mesh = renderMesh;
			List<Vector3> vertices = new List<Vector3>();
			foreach (float[] vertex in renderMeshData.mesh_vertices)
			{
				vertices.Add(new Vector3(vertex[0], vertex[1], vertex[2]));
			}
			
			// Vertices are assigned before triangles because Unity rejects a triangle list that
			// indexes past the current vertex count; e.g. three vertices with indices [0, 1, 2]
			// give one triangle.
			renderMesh.vertices = vertices.ToArray();
			renderMesh.triangles = renderMeshData.mesh_indices;

			List<Vector2> uvs = new List<Vector2>();
			foreach (float[] uv in renderMeshData.mesh_uv)
			{
				uvs.Add(new Vector2(uv[0], uv[1]));
			}
            
			// Unity refuses uv and normal arrays whose length differs from the vertex count.
			renderMesh.uv = uvs.ToArray();
			List<Vector3> normals = new List<Vector3>();
			foreach (float[] normal in renderMeshData.mesh_normals)
			{
				normals.Add(new Vector3(normal[0], normal[1], normal[2]));
			}
			
			renderMesh.normals = normals.ToArray();
			// Shaders
			levelObj.GetComponent<MeshRenderer>().materials = new Material[]
			{
				StructureCache.GetMaterial(renderFile.render_texture_set[0].texture_data.texture_id,renderFile.render_texture_set[0].texture_data.texture_transparent)
			};
			
			// Location. 
			if (renderFile.render_has_loc == 1)
			{
				// Without the flag the level stays at the world origin, where new GameObjects are
				// created.
				levelObj.transform.position = new Vector3(renderFile.render_loc[0],renderFile.render_loc[1],renderFile.render_loc[2]);
			}
			// Child Objects

			foreach (int child in renderFile.render_children)
			{
				RenderData subRenderFile = gameLoader.Renders.GetValueOrDefault(child);
				// A child id with no render record is skipped, as a level without one is.
				if (subRenderFile == null) {
					continue;
				}
				// The mesh is fetched even for a child with no texture set, but it is only used
				// inside the branch below.
				MeshData subRenderMeshData = gameLoader.Meshes.GetValueOrDefault(subRenderFile.render_template.template_mesh.mesh_set[0].polymesh_id); 
				  
				// Children without a texture set are skipped without a log.
				if (subRenderFile.render_has_texture_set) { 
					GameObject childObj = new GameObject(child.ToString());
                    
					childObj.AddComponent<MeshFilter>();
					childObj.AddComponent<MeshRenderer>();

					Mesh subRenderMesh = new Mesh();
                    
					childObj.GetComponent<MeshFilter>().mesh = subRenderMesh;

					List<Vector3> subVertices = new List<Vector3>();
					foreach (float[] vertex in subRenderMeshData.mesh_vertices)
					{
						subVertices.Add(new Vector3(vertex[0], vertex[1], vertex[2]));
					}
                    
					subRenderMesh.vertices = subVertices.ToArray();
					subRenderMesh.triangles = subRenderMeshData.mesh_indices;

					List<Vector2> subUVs = new List<Vector2>();
					foreach (float[] uv in subRenderMeshData.mesh_uv)
					{
						subUVs.Add(new Vector2(uv[0], uv[1]));
					}
                    
					subRenderMesh.uv = subUVs.ToArray();
					List<Vector3> subNormals = new List<Vector3>();
					foreach (float[] normal in subRenderMeshData.mesh_normals)
					{
						subNormals.Add(new Vector3(normal[0], normal[1], normal[2]));
					}
					
					subRenderMesh.normals = subNormals.ToArray();
					childObj.GetComponent<MeshRenderer>().materials = new Material[]
					{
						StructureCache.GetMaterial(subRenderFile.render_texture_set[0].texture_data.texture_id,subRenderFile.render_texture_set[0].texture_data.texture_transparent)
					};

					// The world position is the parent's render_loc plus the child's render_loc,
					// regardless of render_has_loc; e.g. (1, 2, 3) + (0, 1, 0) = (1, 3, 3).
					childObj.transform.position = new Vector3(renderFile.render_loc[0],renderFile.render_loc[1],renderFile.render_loc[2])+new Vector3(subRenderFile.render_loc[0],subRenderFile.render_loc[1],subRenderFile.render_loc[2]);
					// Setting transform.parent keeps the world position just assigned, so the
					// child holds that offset inside the level.
					childObj.transform.parent = levelObj.transform;
					childObj.AddComponent<MeshCollider>();
					childObj.GetComponent<MeshCollider>().sharedMesh = subRenderMesh;
					// Non-convex mesh colliders cannot sit on a non-kinematic Rigidbody in Unity.
					childObj.GetComponent<MeshCollider>().convex = false;
				} 
			}
			// Added after the children are built; the level's collider covers only the level's own
			// mesh.
			levelObj.AddComponent<MeshCollider>();
			levelObj.GetComponent<MeshCollider>().sharedMesh = renderMesh;
			levelObj.GetComponent<MeshCollider>().convex = false;
			// Parenting after positioning keeps each level at its world position under the root.
			levelObj.transform.parent = structureObj.transform;
		}
		// Called once for the whole hierarchy, so every level and child renderer shares a single
		// LOD entry.
		SetupLod(structureObj);
		return structureObj;
	}

	/// <summary>
	/// Follows the same steps as one structure level, but it is keyed by gameLoader.Statics and
	/// draws the render record named by obj_render_object. Unlike a level, the static root itself
	/// gets no MeshCollider; only its children do.
	/// </summary>
	public static GameObject CreateStatic(string filePath)
	{
		GameLoader gameLoader = GameObject.Find("AssetData").GetComponent<GameLoader>();
		if (gameLoader == null)
		{
			Debug.LogError("No Data Found");
			return null;
		}
		StaticData staticFile = gameLoader.Statics.GetValueOrDefault(System.Convert.ToInt32(filePath));
		if (staticFile == null) {
			return null;
		}

		RenderData renderFile = gameLoader.Renders.GetValueOrDefault(staticFile.obj_render_object);
		// Checked before any GameObject exists, so nothing needs destroying on this path.
		if (renderFile == null || !renderFile.render_has_texture_set)
		{
			return null;
		}
		GameObject staticObj = new GameObject(staticFile.obj_name);
		staticObj.AddComponent<MeshFilter>();
		staticObj.AddComponent<MeshRenderer>();
		MeshData renderMeshData =
			gameLoader.Meshes.GetValueOrDefault(renderFile.render_template.template_mesh.mesh_set[0].polymesh_id);
		Mesh renderMesh = new Mesh();
        
		staticObj.GetComponent<MeshFilter>().mesh = renderMesh;
		List<Vector3> vertices = new List<Vector3>();
		foreach (float[] vertex in renderMeshData.mesh_vertices)
		{
			vertices.Add(new Vector3(vertex[0], vertex[1], vertex[2]));
		}
        
		renderMesh.vertices = vertices.ToArray();
		renderMesh.triangles = renderMeshData.mesh_indices;

		List<Vector2> uvs = new List<Vector2>();
		foreach (float[] uv in renderMeshData.mesh_uv)
		{
			uvs.Add(new Vector2(uv[0], uv[1]));
		}
            
		renderMesh.uv = uvs.ToArray();
		List<Vector3> normals = new List<Vector3>();
		foreach (float[] normal in renderMeshData.mesh_normals)
		{
			normals.Add(new Vector3(normal[0], normal[1], normal[2]));
		}
		
		renderMesh.normals = normals.ToArray();
		// Shaders
		staticObj.GetComponent<MeshRenderer>().materials = new Material[]
		{
			StructureCache.GetMaterial(renderFile.render_texture_set[0].texture_data.texture_id,renderFile.render_texture_set[0].texture_data.texture_transparent)
		};
		
		// Location. 
		if (renderFile.render_has_loc == 1)
		{
			staticObj.transform.position = new Vector3(renderFile.render_loc[0],renderFile.render_loc[1],renderFile.render_loc[2]);
		}
		// Child Objects

		foreach (int child in renderFile.render_children)
		{
			RenderData subRenderFile = gameLoader.Renders.GetValueOrDefault(child);
			if (subRenderFile == null) {
				continue;
			}
			MeshData subRenderMeshData = gameLoader.Meshes.GetValueOrDefault(subRenderFile.render_template.template_mesh.mesh_set[0].polymesh_id); 
			  
			if (subRenderFile.render_has_texture_set) { 
				GameObject childObj = new GameObject(child.ToString());
                
				childObj.AddComponent<MeshFilter>();
				childObj.AddComponent<MeshRenderer>();

				Mesh subRenderMesh = new Mesh();
                
				childObj.GetComponent<MeshFilter>().mesh = subRenderMesh;

				List<Vector3> subVertices = new List<Vector3>();
				foreach (float[] vertex in subRenderMeshData.mesh_vertices)
				{
					subVertices.Add(new Vector3(vertex[0], vertex[1], vertex[2]));
				}
                
				subRenderMesh.vertices = subVertices.ToArray();
				subRenderMesh.triangles = subRenderMeshData.mesh_indices;

				List<Vector2> subUVs = new List<Vector2>();
				foreach (float[] uv in subRenderMeshData.mesh_uv)
				{
					subUVs.Add(new Vector2(uv[0], uv[1]));
				}
                
				subRenderMesh.uv = subUVs.ToArray();
				List<Vector3> subNormals = new List<Vector3>();
				foreach (float[] normal in subRenderMeshData.mesh_normals)
				{
					subNormals.Add(new Vector3(normal[0], normal[1], normal[2]));
				}
				
				subRenderMesh.normals = subNormals.ToArray();
				childObj.GetComponent<MeshRenderer>().materials = new Material[]
				{
					StructureCache.GetMaterial(subRenderFile.render_texture_set[0].texture_data.texture_id,subRenderFile.render_texture_set[0].texture_data.texture_transparent)
				};

				childObj.transform.position = new Vector3(renderFile.render_loc[0],renderFile.render_loc[1],renderFile.render_loc[2])+new Vector3(subRenderFile.render_loc[0],subRenderFile.render_loc[1],subRenderFile.render_loc[2]);
				// The children are parented to the static root, so they move along with it.
				childObj.transform.parent = staticObj.transform;
				childObj.AddComponent<MeshCollider>();
				childObj.GetComponent<MeshCollider>().sharedMesh = subRenderMesh;
				childObj.GetComponent<MeshCollider>().convex = false;
			} 
		}
		SetupLod(staticObj);
		return staticObj;
	}

	/// <summary>
	/// Creates a new Material on every call, so two calls with the same id give two separate
	/// materials.
	/// </summary>
	public static Material GetMaterial(int textureID, string textureTrans)
	{
		// Standard is only a starting shader; it is always replaced below.
		Material textureMat = new Material(Shader.Find("Standard"));
		// The as-cast yields null when nothing is found at the path or the asset is not a Texture.
		Texture textureImg = Resources.Load("TEXTURE/"+textureID) as Texture;
		// With a null texture, setting wrapMode throws; the empty catch absorbs it and the
		// material is returned without a main texture.
		try { 
			textureImg.wrapMode = TextureWrapMode.Repeat;
		}catch {
			
		}
        
		textureMat.mainTexture = textureImg;

		if (textureTrans == "ALPHA") { 
		textureMat.shader = Shader.Find("Nature/Tree Creator Leaves");
		} else {
			textureMat.shader = Shader.Find("Mobile/Diffuse");
		}
		return textureMat;
	}

	/// <summary>
	/// Gives the object an LODGroup with two levels: all renderers in the object and its
	/// descendants stay drawn until the object covers less than 1% of the screen height, and
	/// nothing is drawn after that. An existing LODGroup is reused.
	/// </summary>
	public static void SetupLod(GameObject gameObject, float maxVisibleDistance = 400f)
	{
		// Ensure we have an LODGroup component
		LODGroup lodGroup = gameObject.GetComponent<LODGroup>();
		if (lodGroup == null)
		{
			lodGroup = gameObject.AddComponent<LODGroup>();
		}

		// Gather renderers in the GameObject and its children
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		// On this path the LODGroup added above is left with no LODs.
		if (renderers.Length == 0)
		{
			Debug.LogWarning($"[LODUtility] No renderers found on {gameObject.name} or its children.");
			return;
		}

		// One LOD with all renderers at full visibility, then an empty one
		LOD[] lods = new LOD[2];
		// The populated level holds down to 1% of the screen height; below that the object is
		// culled.
		lods[0] = new LOD(0.01f, renderers);   // Full detail down to 1% of the screen height
		lods[1] = new LOD(0.0f, new Renderer[0]); // Below 1%, no renderers

		lodGroup.SetLODs(lods);

		// Configure the fade mode
		lodGroup.fadeMode = LODFadeMode.None;
		// Switching between levels is instant, with no fade and no cross-fade.
		lodGroup.animateCrossFading = false;

		// Set the cull/visible distance
		lodGroup.size = maxVisibleDistance;

		// Recalculate the bounds
		lodGroup.RecalculateBounds();
	}
}
