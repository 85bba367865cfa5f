/*
 * Loads the game's static tables once from StaticDb.json in the same directory as the assembly,
 * using System.Text.Json. The classes in the StaticData namespace mirror the JSON records with
 * public fields. Most numeric fields are nullable, so absent values become null, and callers
 * reading .Value throw on them. StaticDb.Instance reads and deserializes the file on first access
 * and returns the same object afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace MMO.DbProxy.StaticData
{
    public enum EWeaponSlotType
    {
        Auto,
        Pistol,
        Melee,
        Grenade,
        AidItem,
    }

    public enum EWeaponType
    {
        Ray,
        Bullet,
        AidItem,
    }
}

namespace StaticData
{
    /// <summary>
    /// Name fields hold this wrapper, so the string is reached through name.Value.
    /// </summary>
    public class text
    {
        public string Value;
    }

    public class vehicle
    {
        public int? id;
        public text name;
        public int? price;
        public int? is_hard_price;
        public int? level;
        public int? speed;
        public int? hardness;
        public int? damage;
        public int? attackspeed;
        public float? gold_mult;
        public int[] weapons;
    }

    public class weapon
    {
        public int? id;
        public text name;
        public int? weapon_slot_type_id;
        public int? weapon_type_id;
        public int? bullet_id;
        public int? damage;
        public float? shoot_delay;
        public float? fire_interval;
        public float? reload_time;
        public int? storage_bullets;
    }

    public class bullet
    {
        public int? id;
        public float? speed;
        public float? life_time;
    }

    public class item
    {
        public int? id;
        public int? vehicle_id;
    }

    public class product
    {
        public string price;
        public int? vehicle_id;
        public int? golds;
        public int? money;
    }

    public class player_level
    {
        public int? xp;
        public text name;
    }
}

/// <summary>
/// Статические данные игры из файла StaticDb.json.
/// </summary>
public class StaticDb
{
    static StaticDb s_instance;

    /// <summary>
    /// The JSON object keys are strings that System.Text.Json converts to the int keys of these
    /// dictionaries.
    /// </summary>
    public Dictionary<int, StaticData.vehicle> vehicle;
    public Dictionary<int, StaticData.weapon> weapon;
    public Dictionary<int, StaticData.bullet> bullet;
    public List<StaticData.player_level> player_level;
    public Dictionary<string, string> strings;
    public Dictionary<string, StaticData.product> products;

    /// <summary>
    /// Without IncludeFields, System.Text.Json ignores public fields, and every table here would
    /// stay null.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

    public static StaticDb Instance
    {
        get
        {
            if (s_instance == null)
            {
                // For an assembly at /app/MMO.dll this gives /app/StaticDb.json.
                string path = Path.Combine(Path.GetDirectoryName(typeof(StaticDb).Assembly.Location), "StaticDb.json");
                // If reading or parsing throws, s_instance stays null, so the next access tries
                // the file again.
                s_instance = JsonSerializer.Deserialize<StaticDb>(File.ReadAllText(path), JsonOptions);
            }
            return s_instance;
        }
    }
}
