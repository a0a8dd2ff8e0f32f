/*
 * Plain data classes that Newtonsoft.Json fills from game asset records, each field bound by
 * JsonProperty to a JSON key spelled like the field. The records link by integer ids: a zone's
 * props name structure or static templates, structure levels and statics name render records, and
 * render records name meshes, textures and child render records. StructureCache and ZoneCache
 * resolve these ids through the GameLoader tables. A key missing from the JSON leaves its field at
 * the type default: null for strings, arrays, lists and nested classes, and zero or false
 * otherwise. Under Newtonsoft's default settings, JSON keys with no matching field are ignored.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
/// <summary>
/// One zone record; of its fields ZoneCache reads only zone_name and zone_prop_info, the list of
/// props it builds.
/// </summary>
[Serializable]
public class ZoneData
{
    [JsonProperty("zone_type")] public string zone_type;
    /// <summary>
    /// Passed to new GameObject as the name of the zone's root object.
    /// </summary>
    [JsonProperty("zone_name")] public string zone_name;

    [JsonProperty("zone_custom_texture")] public int zone_custom_texture;
    [JsonProperty("zone_width_threshold")] public int zone_width_threshold;
    [JsonProperty("zone_material_threshold")] public int zone_material_threshold;
    [JsonProperty("zone_max_width_index")] public int zone_max_width_index;
    [JsonProperty("zone_max_material_index")] public int zone_max_material_index;
    [JsonProperty("zone_custom_texture_wrap")] public bool zone_custom_texture_wrap;
    [JsonProperty("zone_peace_zone")] public bool zone_peace_zone;
    [JsonProperty("zone_guild_zone")] public bool zone_guild_zone;
    [JsonProperty("zone_minor_radius")] public float zone_minor_radius;
    [JsonProperty("zone_major_radius")] public float zone_major_radius;
    [JsonProperty("zone_min_blend")] public float zone_min_blend;
    [JsonProperty("zone_max_blend")] public float zone_max_blend;
    [JsonProperty("zone_influence")] public float zone_influence;
    [JsonProperty("zone_unknown1")] public float zone_unknown1;
    [JsonProperty("zone_y_offset")] public float zone_y_offset;
    [JsonProperty("zone_global_height")] public float zone_global_height;
    [JsonProperty("zone_transition_height")] public float zone_transition_height;
    [JsonProperty("zone_upper_transition_height")] public float zone_upper_transition_height;
    [JsonProperty("zone_tile_cord_type")] public string zone_tile_cord_type;
    [JsonProperty("zone_tile_pattern_prob")] public float zone_tile_pattern_prob;
    [JsonProperty("zone_pattern_type")] public string zone_pattern_type;
    [JsonProperty("zone_sea_level_index")] public int zone_sea_level_index;
    [JsonProperty("zone_sea_level")]  public float zone_sea_level;
    [JsonProperty("zone_sea_level_type")] public string zone_sea_level_type;
    [JsonProperty("zone_grad")] public float zone_grad;
    [JsonProperty("zone_tile_set")] public int zone_tile_set;
    [JsonProperty("zone_song")] public int zone_song;
    [JsonProperty("zone_is_biom")] public bool zone_is_biom;
    [JsonProperty("zone_biom")] public ZoneBiom zone_biom;
    /// <summary>
    /// Typed as object[], so the elements keep no fixed shape: JSON objects and arrays arrive as
    /// Newtonsoft JObject and JArray, and plain values as boxed long, double, string or bool, each
    /// needing a cast or conversion before use.
    /// </summary>
    [JsonProperty("zone_weather_events")] public object[] zone_weather_events;
    [JsonProperty("zone_has_water")] public bool zone_has_water;
    [JsonProperty("zone_water")] public ZoneWater zone_water;
    [JsonProperty("zone_has_terrain_gen")] public bool zone_has_terrain_gen;
    [JsonProperty("zone_terrain_gen")] public ZoneTerrainGen zone_terrain_gen;
    [JsonProperty("zone_patterns")] public object[] zone_patterns;
    [JsonProperty("zone_alts")] public object[] zone_alts;
    [JsonProperty("zone_terrain_objects")] public ZoneTerrainObject[] zone_terrain_objects;
    [JsonProperty("zone_mobile_info")] public ZoneMobileInfo[] zone_mobile_info;
    [JsonProperty("zone_sound_info")] public object[] zone_sound_info;
    [JsonProperty("zone_dungeon_info")] public object[] zone_dungeon_info;
    /// <summary>
    /// ZoneCache builds one GameObject per entry, in array order, and each entry needs a non-null
    /// prop_data.prop_basic_zone; an empty array yields a zone root with no props.
    /// </summary>
    [JsonProperty("zone_prop_info")] public ZonePropInfo[] zone_prop_info;
    [JsonProperty("zone_architecture")] public string[] zone_architecture;
    [JsonProperty("zone_events")] public object[] zone_events;
    [JsonProperty("zone_point_sets")] public object[] zone_point_sets;
    [JsonProperty("zone_has_layers")] public bool zone_has_layers;
    /// <summary>
    /// A JSON array of number arrays; the type fixes neither the outer nor the inner lengths.
    /// </summary>
    [JsonProperty("zone_textures")] public List<List<double>> zone_textures;
}

[Serializable]
public class ZoneBiom
{
    [JsonProperty("biom_sky_state_id")] public int biom_sky_state_id;
    [JsonProperty("biom_environment_state_id")] public string biom_environment_state_id;
    [JsonProperty("biom_weather_state_id")] public string biom_weather_state_id;
}

[Serializable]
public class ZoneWater
{
    [JsonProperty("water_texture")] public int water_texture;
    [JsonProperty("water_unknown1")] public float[] water_unknown1;
    [JsonProperty("water_x_wave_length")] public float water_x_wave_length;
    [JsonProperty("water_z_wave_length")] public float water_z_wave_length;
    [JsonProperty("water_x_speed")] public float water_x_speed;
    [JsonProperty("water_z_speed")] public float water_z_speed;
    [JsonProperty("water_unknown2")] public float water_unknown2;
    [JsonProperty("water_amplitude")] public float water_amplitude;
    [JsonProperty("water_vertex_density")] public float water_vertex_density;
    [JsonProperty("water_texture_density")] public float water_texture_density;
    [JsonProperty("water_color")] public float[] water_color;
    [JsonProperty("water_reflectivity")] public float water_reflectivity;
    [JsonProperty("water_eye_factor")] public float water_eye_factor;
}

[Serializable]
public class ZoneTerrainGen
{
    [JsonProperty("terrain_type")] public string terrain_type;
    [JsonProperty("terrain_max_x")] public float terrain_max_x;
    [JsonProperty("terrain_max_z")] public float terrain_max_z;
    [JsonProperty("terrain_x_size")] public float terrain_x_size;
    [JsonProperty("terrain_z_size")] public float terrain_z_size;
    [JsonProperty("terrain_min_y")] public float terrain_min_y;
    [JsonProperty("terrain_max_y")] public float terrain_max_y;
    [JsonProperty("terrain_image")] public int terrain_image;
}

[Serializable]
public class ZoneTerrainObject
{
    [JsonProperty("terrain_object_id")] public int terrain_object_id;
    [JsonProperty("terrain_object_h")] public float terrain_object_h;
    [JsonProperty("terrain_object_lacunarity")] public float terrain_object_lacunarity;
    [JsonProperty("terrain_object_octaves")] public int terrain_object_octaves;
    [JsonProperty("terrain_object_offset")] public float terrain_object_offset;
    [JsonProperty("terrain_object_gain")] public float terrain_object_gain;
    [JsonProperty("terrain_object_min_alt")] public float terrain_object_min_alt;
    [JsonProperty("terrain_object_max_alt")] public float terrain_object_max_alt;
    [JsonProperty("terrain_object_min_slope")] public float terrain_object_min_slope;
    [JsonProperty("terrain_object_max_slope")] public float terrain_object_max_slope;
    [JsonProperty("terrain_object_max_pop")] public int terrain_object_max_pop;
    [JsonProperty("terrain_object_is_fractal_pop")] public bool terrain_object_is_fractal_pop;
    [JsonProperty("terrain_object_unknown1")] public int terrain_object_unknown1;
    [JsonProperty("terrain_object_y_offset")] public float terrain_object_y_offset;
    [JsonProperty("terrain_object_pop_image_id")] public int terrain_object_pop_image_id;
    [JsonProperty("terrain_object_image_min_y")] public float terrain_object_image_min_y;
    [JsonProperty("terrain_object_image_max_y")] public float terrain_object_image_max_y;
}

/// <summary>
/// Whatever mobile_type says, mobile_data is read into the single MobileData shape, so keys outside
/// that shape are dropped.
/// </summary>
[Serializable]
public class ZoneMobileInfo
{
    [JsonProperty("mobile_type")] public string mobile_type;
    [JsonProperty("mobile_data")] public MobileData mobile_data;
}

[Serializable]
public class MobileData
{
    [JsonProperty("mobile_base_zone")] public MobileBaseZone mobile_base_zone;
    [JsonProperty("mobile_rune_stone_ids")] public int[] mobile_rune_stone_ids;
}

[Serializable]
public class MobileBaseZone
{
    [JsonProperty("basic_zone_spawn_location")] public float[] basic_zone_spawn_location;
    [JsonProperty("basic_zone_name_override")] public string basic_zone_name_override;
    [JsonProperty("basic_zone_time_to_respawn")] public float basic_zone_time_to_respawn;
    [JsonProperty("basic_zone_spawn_radius")] public float basic_zone_spawn_radius;
}

/// <summary>
/// As with ZoneMobileInfo, prop_data has one fixed shape; ZoneCache never reads prop_type and
/// decides how to build the prop from the template id alone.
/// </summary>
[Serializable]
public class ZonePropInfo
{
    [JsonProperty("prop_type")] public string prop_type;
    [JsonProperty("prop_data")] public PropData prop_data;
}

[Serializable]
public class PropData
{
    [JsonProperty("prop_basic_zone")] public PropBasicZone prop_basic_zone;
}

[Serializable]
public class PropBasicZone
{
    /// <summary>
    /// Read as x, y, z from indices 0 to 2, so at least three values are needed; e.g. [10, 0, -5]
    /// places the prop at (10, 0, -5) relative to the zone root's position.
    /// </summary>
    [JsonProperty("basic_zone_spawn_location")] public float[] basic_zone_spawn_location;
    /// <summary>
    /// Looked up first in the structure table and then in the static table; an id found in neither
    /// makes the whole zone build return null.
    /// </summary>
    [JsonProperty("basic_zone_template_id")] public int basic_zone_template_id;
    /// <summary>
    /// Applied in degrees about the Y axis through Quaternion.Euler, with the X and Z rotation
    /// always zero.
    /// </summary>
    [JsonProperty("basic_zone_y_rot")] public float basic_zone_y_rot;
}

/// <summary>
/// Root record of a multi-level structure, keyed by id in the GameLoader structure table; obj_name
/// becomes the root GameObject's name.
/// </summary>
[Serializable]
public class StructureData
{
    [JsonProperty("obj_name")] public string obj_name;
    /// <summary>
    /// Each level value is the id of the render record that draws that level.
    /// </summary>
    [JsonProperty("structure_levels")] public StructureLevel[] structure_levels;
}

[Serializable]
public class StructureLevel
{
    /// <summary>
    /// Also becomes the level GameObject's name, e.g. 1234 gives "1234".
    /// </summary>
    [JsonProperty("level_value")] public int level_value;
}

/// <summary>
/// A single-object template whose obj_render_object is the key of the one render record drawn for
/// it.
/// </summary>
[Serializable]
public class StaticData
{
    [JsonProperty("obj_name")] public string obj_name;
    [JsonProperty("obj_render_object")] public int obj_render_object;
}

/// <summary>
/// A drawable node; only the first mesh_set entry and the first texture-set entry are used, so both
/// must exist whenever render_has_texture_set is true.
/// </summary>
[Serializable]
public class RenderData
{
    /// <summary>
    /// When false, the record produces no GameObject, whether it is a level, a static or a child.
    /// </summary>
    [JsonProperty("render_has_texture_set")] public bool render_has_texture_set;
    [JsonProperty("render_template")] public RenderTemplate render_template;
    [JsonProperty("render_texture_set")] public RenderTextureSet[] render_texture_set;
    /// <summary>
    /// An int flag rather than a bool: only the value 1 moves a level or static to render_loc, and
    /// any other value leaves it at the origin.
    /// </summary>
    [JsonProperty("render_has_loc")] public int render_has_loc;
    /// <summary>
    /// Three floats x, y, z; for a child record they are always added to the parent's render_loc,
    /// whatever either record's render_has_loc holds.
    /// </summary>
    [JsonProperty("render_loc")] public float[] render_loc;
    /// <summary>
    /// Ids of further render records, built as direct children; their own children are not built.
    /// The list must not be null when the record is used.
    /// </summary>
    [JsonProperty("render_children")] public List<int> render_children;
}

[Serializable]
public class RenderTemplate
{
    [JsonProperty("template_mesh")] public TemplateMesh template_mesh;
}

[Serializable]
public class TemplateMesh
{
    /// <summary>
    /// Only index 0 is read; further entries have no effect.
    /// </summary>
    [JsonProperty("mesh_set")] public MeshSetEntry[] mesh_set;
}

[Serializable]
public class MeshSetEntry
{
    /// <summary>
    /// Key into the GameLoader mesh table.
    /// </summary>
    [JsonProperty("polymesh_id")] public int polymesh_id;
}

[Serializable]
public class RenderTextureSet
{
    [JsonProperty("texture_data")] public RenderTextureData texture_data;
}

[Serializable]
public class RenderTextureData
{
    /// <summary>
    /// Names the Resources asset at TEXTURE/ followed by the id, e.g. 57 loads "TEXTURE/57".
    /// </summary>
    [JsonProperty("texture_id")] public int texture_id;
    /// <summary>
    /// Compared with the exact string "ALPHA" to choose a leaf shader; null or any other value
    /// selects Mobile/Diffuse.
    /// </summary>
    [JsonProperty("texture_transparent")] public string texture_transparent;
}

/// <summary>
/// Raw mesh arrays in which vertices, uv and normals run in parallel, one entry per vertex, and
/// must have equal lengths for Unity to accept them.
/// </summary>
[Serializable]
public class MeshData
{
    /// <summary>
    /// Each inner array is x, y, z; entries beyond index 2 are ignored.
    /// </summary>
    [JsonProperty("mesh_vertices")] public float[][] mesh_vertices;
    /// <summary>
    /// Each inner array is u, v; entries beyond index 1 are ignored.
    /// </summary>
    [JsonProperty("mesh_uv")] public float[][] mesh_uv;
    [JsonProperty("mesh_normals")] public float[][] mesh_normals;
    /// <summary>
    /// A flat triangle list copied straight into Mesh.triangles, so its length must be a multiple
    /// of three and every value an index into mesh_vertices; e.g. [0, 1, 2, 0, 2, 3] makes two
    /// triangles from four vertices.
    /// </summary>
    [JsonProperty("mesh_indices")] public int[] mesh_indices;
}
