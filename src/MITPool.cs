/*
 * Keeps spare instances of resource prefabs in lists keyed by their Resources path and hands them
 * out through TakeObject. When a list has nothing to give, it loads and instantiates the prefab.
 * Coins and spheres use their own lists, where an inactive coin counts as free and stays listed
 * after being handed out. Other objects leave their list when taken, and DeleteObject destroys
 * them instead of keeping them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MITPool : MonoBehaviour 
{
	public static MITPool instance;
    public enum ObjectType {Shell, Enemy, Back, Effect};

	public string coinsPath = "Prefabs/Coins/Coin";
	public string spheresPath = "Prefabs/Spheres/Sphere";

	public Dictionary<string, List<MITIPoolable>> DictionaryOfPoolObjects  = new Dictionary<string, List<MITIPoolable>>();
	public List<MITCoin> MCoinsGold = new List<MITCoin>();
	public List<MITCoin> MCoinsSphere = new List<MITCoin>();
	private  MITCoin _sphereObject, _coinObject, _mCoinGoldPrototype, _mCoinSpherePrototype;


	void Awake()
	{
		instance = this;
		_sphereObject = Resources.Load<MITCoin>(spheresPath);
		_coinObject = Resources.Load <MITCoin>(coinsPath);
	}

	public static void AddObjectToPool(string key, MITIPoolable obj)
	{
		if (!instance.DictionaryOfPoolObjects.ContainsKey(key))
			instance.DictionaryOfPoolObjects.Add(key, new List<MITIPoolable>());
		instance.DictionaryOfPoolObjects[key].Add(obj);
	}

	public static void RemoveObjects(string key)
	{
		if (instance == null || string.IsNullOrEmpty(key))
			return;
		if (instance.DictionaryOfPoolObjects.ContainsKey(key))
		{
			List<MITIPoolable> list = instance.DictionaryOfPoolObjects[key];
			// Goes from back to front. Any item whose cast or destroy throws is skipped, and the
			// key is removed afterwards anyway.
			for (int i = list.Count-1; i >= 0; i--)
			{
				try
				{
					Destroy(((MonoBehaviour)list[i]).gameObject);
					list[i] = null;
				}
				catch {}
			}
			list.Clear();
			instance.DictionaryOfPoolObjects.Remove(key);
		}
	}

	public static MITIPoolable TakeObject(string key, bool newObject = false)
	{
		if (instance == null)
			return null;
		if (!newObject)
		{
			MITIPoolable item = null;
			if (instance.DictionaryOfPoolObjects.ContainsKey(key))
			{
				var items = instance.DictionaryOfPoolObjects[key];
				int count = items.Count;
				if (count > 0)
				{
					// The i--/i++ pair keeps i at 0 while count shrinks, so each pass takes the
					// front item. An effect whose object is still active is dropped and the scan
					// goes on.
					for (int i = 0; i < count; i--, count--, i++)
					{
						item = items[i];
						items.Remove(item);
						if (item is MITEffect)
						{
							GameObject go = ((MonoBehaviour)item).gameObject;
							if ((go != null) && (!go.activeSelf))
								return item;
						}
						else
							return item;
					}
					
				}
			}
		}
		// Reached when newObject is set or the list gave nothing. A missing shell prefab falls
		// back to gun_1, and the shell records the path actually used.
		Object prototype = Resources.Load(key, typeof(MITIPoolable));
		if (prototype == null && key.Contains("Prefabs/Shells/"))
		{
			key = "Prefabs/Shells/gun_1";
			prototype = Resources.Load(key, typeof(MITIPoolable));
		}
		var newItem = Instantiate(prototype) as MITIPoolable;
		if (key.Contains("Prefabs/Shells/"))
		{
			try
			{
                    ((MITShell)newItem).path = key;
			}
			catch {}
		}
		return newItem;
	}

	public static void DeleteObject(MITIPoolable _obj)
	{
		// Objects not marked Poolable are left untouched.
		if (instance == null || !_obj.Poolable)
			return;
		foreach (List<MITIPoolable> list in instance.DictionaryOfPoolObjects.Values)
		{
            if (list != null && list.Contains(_obj))
			{
				list.Remove(_obj);
				break;
			}
		}
		var behaviour = _obj as MonoBehaviour;
		GameObject go = behaviour != null ? behaviour.gameObject : null;
		if (go != null)
		{
			// Removes the object from whichever list held it, then deactivates and destroys it
			// rather than keeping it for reuse.
			go.SetActive(false);
			Destroy(go);
		}
	}

    static public MITCoin TakeCoinGold()
	{
		if (instance == null)
			return null;
			return instance.TakeCoin();
	}

    static public MITCoin TakeCoinSphere()
	{
		if (instance == null)
			return null;
		// Takes from the sphere list and prototype, and flags the coin as a sphere.
		MITCoin coin = instance.TakeCoin(true);
		coin.isSphere = true;
		return coin;
	}



    /// <summary>
    /// A free coin is returned without being activated. A new one is cloned from the prototype
    /// field, or from the loaded resource when that is null, and added to the list.
    /// </summary>
    MITCoin TakeCoin(bool sphere = false)
	{
		List<MITCoin> list = sphere ? MCoinsSphere : MCoinsGold;
		for (int i = 0; i < list.Count; i++)
		{
            MITCoin item = list[i];
			if (item != null && !item.gameObject.activeSelf)
				return item;
		}
        MITCoin res = sphere?_mCoinSpherePrototype:_mCoinGoldPrototype;
		if(res == null){
            res = sphere?_sphereObject : _coinObject;
		}
        res = Instantiate<MITCoin>(res);
		list.Add(res);
		return res;
	}

	public static void PrespawnEnemy(string path, int count)
	{
		// Prespawns only once per path. Any existing list for the path, or a count below 1, does
		// nothing. The prespawned enemies stay inactive until taken.
		if (instance == null || count < 1 || instance.DictionaryOfPoolObjects.ContainsKey(path))
			return;
		MITEnemy prototype = Resources.Load<MITEnemy>(path);
		if (prototype != null)
		{
			for (int i = 0; i < count; i++)
			{
				MITEnemy enemy = Instantiate<MITEnemy>(prototype);
				enemy.gameObject.SetActive(false);
				AddObjectToPool(path, enemy);
			}
		}
		else
			Debug.LogError("Could not load MITEnemy prototype in PrespawnEnemy");
	}
}
