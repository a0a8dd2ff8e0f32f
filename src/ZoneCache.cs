/*
 * Builds one zone's root GameObject from the GameLoader zone record with the given id. Each listed
 * prop is created through StructureCache and placed by its spawn location and Y rotation. A prop
 * whose template is neither a structure nor a static, or whose build returns null, makes the whole
 * call return null.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Unlike StructureCache, CreateZone is an instance method, so it is called on a ZoneCache
/// component.
/// </summary>
public class ZoneCache : MonoBehaviour
{

	public GameObject CreateZone(int id)
	{
		GameLoader gameLoader = GameObject.Find("AssetData").GetComponent<GameLoader>();
		if (gameLoader == null)
		{
			Debug.LogError("No Data Found");
			return null;
		}
		ZoneData zoneFile = gameLoader.Zones.GetValueOrDefault(id);
		if (zoneFile == null)
		{
			Debug.LogError("No zoneFile Found");
			return null;
		}	
		GameObject zoneObj = new GameObject(zoneFile.zone_name);
		List<GameObject> builtProps = new List<GameObject>();
		foreach (ZonePropInfo prop in zoneFile.zone_prop_info)
		{
			PropBasicZone basicData = prop.prop_data.prop_basic_zone;
			GameObject propObj = null;

			// Structures are checked first, so an id present in both tables builds as a structure.
			if (gameLoader.Structures.ContainsKey(basicData.basic_zone_template_id))
			{
				propObj = StructureCache.CreateStructure(basicData.basic_zone_template_id.ToString());
			}else if (gameLoader.Statics.ContainsKey(basicData.basic_zone_template_id))
			{
				propObj = StructureCache.CreateStatic(basicData.basic_zone_template_id.ToString());
			}

			if (propObj == null) {
				Debug.LogError("No Structure or Static File For: "+basicData.basic_zone_template_id.ToString());
				// The zone root and the props already built are destroyed, so nothing stays in the
				// scene.
				Destroy(zoneObj);
				foreach (GameObject builtProp in builtProps) {
					Destroy(builtProp);
				}
				return null;
			}
			builtProps.Add(propObj);
	
			// The new root sits at the origin, so the prop lands exactly at its spawn location.
			propObj.transform.position = zoneObj.transform.position+new Vector3(basicData.basic_zone_spawn_location[0],basicData.basic_zone_spawn_location[1],basicData.basic_zone_spawn_location[2]);
			propObj.transform.rotation = Quaternion.Euler(0, basicData.basic_zone_y_rot, 0);
		}
		return zoneObj;
	}

}
