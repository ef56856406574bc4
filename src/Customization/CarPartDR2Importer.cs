/*
 * Sets up a console command that converts car customization data: it loads every JSON text asset
 * under DB/Customization DR2, parses each into a CarSharedMeta, keeps those that have at least one
 * body kit, and hands each to the per-car Convert overload. Init runs once the game engine starts.
 * It resolves the database, loads the player car list, and indexes the part asset names under
 * DB/Parts. DR1_Output and DR1_OutputPart describe an XML layout for one car and its parts.
 */
using DB;
using DB.Meta;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using static Customization.CarPartDR2Importer;

namespace Customization
{
    public static class CarPartDR2Importer
    {
        private const int PARTS_ID_SHIFT = 20;

        /// <summary>
        /// Maps the lowercased text after the first underscore of each part asset name to the full
        /// asset name; Init fills it.
        /// </summary>
        private static Dictionary<string, string> m_fileNames = new Dictionary<string, string>();
        private static BaseModel m_db;
        private static List<PlayerCar> m_carDB;

        private static HashSet<string> m_fullList = new HashSet<string>()
        {
            "Bonnet",
            "BumperFront",
            "BumperRear",
            "Cage",
            "Doors",
            "Exhaust",
            "LightsFront",
            "LightsRear",
            "Mirrors",
            "Roof",
            "Skirts",
            "Spoiler",
            "Trunk",
            "Wing",

            "SeatLeft",
            "SeatRight",
            "SteeringWheel",
            "Handbrake",
            "Shifter"
        };

        public static void Init()
        {
            GameConsole.SetCmd("db2_customization_convert", Convert);

            m_db = DI.DependencyInjector.Resolve<BaseModel>();
            m_carDB = m_db.QueryAll<PlayerCar>();

            var assets = Resources.LoadAll<TextAsset>("DB/Parts/");
            foreach (var asset in assets)
            {
                // A split count of 2 keeps any later underscores in the second piece:
                // "12_Body_Kit" gives "12" and "Body_Kit", stored under "body_kit". Names without
                // an underscore are skipped, and a later duplicate key overwrites an earlier one.
                var sp = asset.name.Split(new char[] { '_' }, 2);
                if (sp.Length > 1)
                {
                    m_fileNames[sp[1].ToLower()] = asset.name;
                }
            }
        }

        [Serializable]
        public class DR1_Output
        {            
            [XmlAttribute]
            public int carId;

            [XmlAttribute]
            public int emptyBonnetId;

            [XmlAttribute]
            public string path;

            /// <summary>
            /// Each part is serialized as a "type" element, while carId, emptyBonnetId and path
            /// become attributes.
            /// </summary>
            [XmlElement(ElementName = "type")]
            public List<DR1_OutputPart> parts;
        }

        [Serializable]
        public class DR1_OutputPart
        {
            /// <summary>
            /// meta and sort have no Xml attributes, so XmlSerializer writes them as child
            /// elements.
            /// </summary>
            public SharedConfigs_DR2.BodyKitItem meta;

            public int sort;

            [XmlAttribute]
            public int id;

            /// <summary>
            /// With DefaultValue(""), XmlSerializer leaves the attribute out when the value equals
            /// the empty string.
            /// </summary>
            [XmlAttribute]
            [DefaultValue("")]
            public string prefab;

            [XmlAttribute]
            [DefaultValue("")]
            public string type;

            [XmlAttribute]
            [DefaultValue("")]
            public string force;

            [XmlAttribute]
            [DefaultValue("")]
            public string model0;

            [XmlAttribute]
            [DefaultValue("")]
            public string enable;

            [XmlAttribute]
            [DefaultValue("")]
            public string disable;

            [XmlAttribute]
            [DefaultValue("")]
            public string take;

            [XmlAttribute]
            [DefaultValue("")]
            public string include;

            [XmlAttribute]
            [DefaultValue("")]
            public string exclude;
        }

        public static void Convert()
        {
            var meta = new List<SharedConfigs_DR2.CarSharedMeta>();

            var resources = Resources.LoadAll<TextAsset>("DB/Customization DR2");
            
            foreach (var res in resources)
            {
                var c = SimpleJSON.JSON.Parse<SharedConfigs_DR2.CarSharedMeta>(res.text, true);
                // Unparsable files and metas without body kits are dropped before any conversion
                // runs.
                if (c != null)
                {
                    if (c.bodyKits.Count > 0)
                    {
                        meta.Add(c);
                    }
                }
            }

            foreach (var m in meta)
            {
                Convert(m);
            }
        }

        public static void Convert(SharedConfigs_DR2.CarSharedMeta meta)
        {
        }

        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            // The load hook only subscribes. Init, which needs the dependency injector and
            // database, waits for OnGameEngineStart.
            GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, _ => Init());
        }
    }
}
