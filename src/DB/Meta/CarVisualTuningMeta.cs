/*
 * Describes purchasable car visual tuning items and global game settings as plain data classes.
 * Unity fills them through the private [SerializeField] fields, and XmlSerializer fills them
 * through the public properties. Each property is a thin wrapper over its private field, so
 * inspector data and XML data land in the same storage. Costs and starting balances are kept as
 * ObscuredInt in memory and cast back to int on read. Integer lists that XML holds as one string
 * are parsed by XmlTools in property setters. Feature locks are turned into a dictionary the first
 * time they are requested.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
namespace DB.Meta
{
    /// <summary>
    /// Мета информация о покупаемой вещи - цвет, лаймы и т.д.
    /// </summary>
    [Serializable]
    public abstract class CarVisualTuningMeta : IDBMeta, IDBCanCost
    {
        /// <summary>
        /// Written as an XML attribute, while Unity serializes the private field below, so both
        /// routes share one value.
        /// </summary>
        [XmlAttribute]
        public int id {
            get { return m_id; }
            set { m_id = value; }
        }
        [SerializeField]
        private int m_id;


        /// <summary>
        /// Backed by ObscuredInt: the setter relies on the implicit conversion from int and the
        /// getter casts back, so callers only ever see a plain int.
        /// </summary>
        [XmlAttribute]
        public int cost {
            get { return (int)m_cost; }
            set { m_cost = value; }
        }
        [SerializeField]
        private ObscuredInt m_cost;
        
        [XmlAttribute]
        public bool defaultLocked
        {
            get { return m_defaultLocked; }
            set { m_defaultLocked = value; }
        }
        [SerializeField]
        private bool m_defaultLocked;
        
        [XmlAttribute]
        public int guiIndex
        {
            get { return m_guiIndex; }
            set { m_guiIndex = value; }
        }
        [SerializeField]
        private int m_guiIndex;

    }

    /// <summary>
    /// Мета о материалах для тюнинга машин, какие параметры влияют на какие материалы
    /// </summary>
    public class BaseColorMeta : CarVisualTuningMeta
    {
        /// <summary>
        /// Material settings for this tuning item; the color property below reads and writes
        /// through this object and keeps no copy of its own.
        /// </summary>
        public CarVisualManager.MaterialParameters materialParams;

        /// <summary>
        /// Left out of XML so the color is stored only once, inside materialParams; it is nullable,
        /// so an item may leave its color unset.
        /// </summary>
        [XmlIgnore]
        public Color32? color
        {
            get { return materialParams.color; }
            set { materialParams.color = value; }
        }
    }
    
    [Serializable]
    public class CarColorMeta : BaseColorMeta
    {
        /// <summary>
        /// Car this color belongs to, kept apart from the inherited id, which identifies the color
        /// entry itself.
        /// </summary>
        [XmlAttribute]
        public int carId
        {
            get { return m_carId; }
            set { m_carId = value; }
        }
        [SerializeField]
        private int m_carId;//not ID 

        [XmlAttribute]
        public string name {
            get { return m_name; }
            set { m_name = value; }
        }
        [SerializeField]
        private string m_name;
    }

    [Serializable]
    public class LockInfo
    {
        /// <summary>
        /// One XML lock entry pairing a feature with a level; FeatuersLocksInfo turns a list of
        /// these into a feature-to-level lookup.
        /// </summary>
        [XmlAttribute]
        public int level 
        { 
            get { return m_level; } 
            set { m_level = value; } 
        }
        [SerializeField]
        private int m_level;

        [XmlAttribute]
        public GameGlobalFeature feature
        {
            get { return m_feature; } 
            set { m_feature = value; } 
        }
        [SerializeField]
        private GameGlobalFeature m_feature;
        
    }
    [Serializable]
    public class FeatuersLocksInfo
    {
        [SerializeField]
        private System.Collections.Generic.List<LockInfo> m_xmlLocks = new System.Collections.Generic.List<LockInfo>();
        
        /// <summary>
        /// Serialized as a locks element; DispatchLocks sets it to null once its entries have been
        /// copied into the dictionary.
        /// </summary>
        [XmlArray("locks")]
        public System.Collections.Generic.List<LockInfo> xmlLocks
        {
            get { return m_xmlLocks; }
            set { m_xmlLocks = value; }
        }

        /// <summary>
        /// Private and without SerializeField, so Unity does not keep it; it is filled from
        /// xmlLocks on the first GetDispatchedLocks call.
        /// </summary>
        private System.Collections.Generic.Dictionary<GameGlobalFeature, int> m_dispatchedLocks = new System.Collections.Generic.Dictionary<GameGlobalFeature, int>();
        
        /// <summary>
        /// Dirty way to get dictionaries from data
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.Dictionary<GameGlobalFeature, int> GetDispatchedLocks()
        {
            // The first call fills the dictionary; later calls find xmlLocks null and return the
            // same dictionary unchanged.
            DispatchLocks();
            return m_dispatchedLocks;
        }

        private void DispatchLocks()
        {
            // A null list means the entries were already dispatched or never set, so the existing
            // dictionary is left as it is.
            if (xmlLocks == null)
                return;
            
            m_dispatchedLocks.Clear();
            foreach (var lockLevel in xmlLocks)
            {
                // Dictionary.Add throws ArgumentException if two entries name the same feature;
                // entries are not merged.
                m_dispatchedLocks.Add(lockLevel.feature, lockLevel.level);
            }
            
            // add defaults
            m_dispatchedLocks.Add(GameGlobalFeature.Unknown, 0);
            
            // Dropping the list makes dispatching run only once; otherwise the next call would add
            // the Unknown default again and throw. An XML entry for Unknown also makes that
            // default Add throw.
            xmlLocks = null;
        }
    }
        
    /// <summary>
    /// Glass color by carId
    /// </summary>
    [Serializable]
    public class GlassColorMeta : BaseColorMeta
    {
        /// <summary>
        /// Car whose glass uses this color, separate from the inherited id.
        /// </summary>
        [XmlAttribute]
        public int carId
        {
            get { return m_carId; }
            set { m_carId = value; }
        }
        [SerializeField]
        private int m_carId;//not ID 
    }

    [Serializable]
    public class GlobalGameSettings
    {       
        
        /// <summary>
        /// Plain public fields here become child elements named after each field when XmlSerializer
        /// writes them.
        /// </summary>
        [Serializable] 
        public class ExpSettings
        {
            public int raceStart;
            public int raceEnd;
            public int bronze;
            public int silver;
            public int gold;
            public float estimatePerSecond;
            public int mp_raceStart;
            public int mp_raceEnd;
            public int mp_challengeStart;
            public float elapsedPerSecond;


            /// <summary>
            /// mp_challenge is stored in XML as one string; the getter formats the list, and the
            /// setter replaces it with a freshly parsed list.
            /// </summary>
            [XmlElement("mp_challenge")]
            public string xmlMp_challenge
            {
                get { return XML.XmlTools.ListIntToString(m_mp_challengeList); }
                set { m_mp_challengeList = XML.XmlTools.StringToListInt(value); }
            }

            [SerializeField]
            private System.Collections.Generic.List<int> m_mp_challengeList = new System.Collections.Generic.List<int>();
            
            /// <summary>
            /// Wraps the list that is current when the getter runs; a wrapper taken before the
            /// setter above runs keeps showing the old list, because the setter swaps in a new
            /// instance.
            /// </summary>
            [XmlIgnore]
            public System.Collections.ObjectModel.ReadOnlyCollection<int> mp_challengeList
            {
                get { return m_mp_challengeList.AsReadOnly(); }
            }
        }

        /// <summary>
        /// Created here so the settings object exists even when XML has no expSettings element.
        /// </summary>
        public ExpSettings expSettings = new ExpSettings();

        /// <summary>
        /// expTable also travels as one string and is parsed into a new m_expTableList by XmlTools.
        /// </summary>
        [XmlElement("expTable")]
        public string xmlExpTable
        {
            get { return XML.XmlTools.ListIntToString(m_expTableList); }
            set { m_expTableList = XML.XmlTools.StringToListInt(value); }
        }
        
        [SerializeField]
        private System.Collections.Generic.List<int> m_expTableList = new System.Collections.Generic.List<int>();

        /// <summary>
        /// Starting balances are obscured in memory; their public properties below convert them to
        /// and from int.
        /// </summary>
        [SerializeField]
        private ObscuredInt m_startCoins;
        [SerializeField]
        private ObscuredInt m_startRatingPoints;
        [SerializeField]
        private ObscuredInt m_tutorial1pack7coins;
        [SerializeField]
        private int m_goldMoney;
        
        [SerializeField]
        private float m_goldMFactor;
        [SerializeField]
        private float m_goldEFactor;
        
        [SerializeField]
        private int m_pageLikeCoinsCost;
        [SerializeField]
        private int m_subscribeCoinsCost;
        [SerializeField]
        private int m_startFocusedCar;

        /// <summary>
        /// Stays empty rather than null when XML has no modName element.
        /// </summary>
        public string modName = "";
        /// <summary>
        /// Same kind of read-only view as mp_challengeList, over the list rebuilt by xmlExpTable.
        /// </summary>
        [XmlIgnore] 
        public System.Collections.ObjectModel.ReadOnlyCollection<int> expTableList
        {
            get { return m_expTableList.AsReadOnly(); }
        }

        /// <summary>
        /// Public properties without Xml attributes are written by XmlSerializer as child elements
        /// named after the property.
        /// </summary>
        public int goldMoney
        {
            get { return m_goldMoney; }
            set { m_goldMoney = value; }
        }

        public float goldMFactor
        {
            get { return m_goldMFactor; }
            set { m_goldMFactor = value; }
        }
        
        public float goldEFactor
        {
            get { return m_goldEFactor; }
            set { m_goldEFactor = value; }
        }

        public int pageLikeCoinsCost
        {
            get { return m_pageLikeCoinsCost; }
            set { m_pageLikeCoinsCost = value; }
        }
        public int subscribeCoinsCost
        {
            get { return m_subscribeCoinsCost; }
            set { m_subscribeCoinsCost = value; }
        }

        public int startCoins
        {
            get { return (int)m_startCoins; }
            set { m_startCoins = value; }
        }
        

        public int startRatingPoints
        {
            get { return (int)m_startRatingPoints; }
            set { m_startRatingPoints = value; }
        }

        public int startFocusedCar
        {
            get { return m_startFocusedCar; }
            set { m_startFocusedCar = value; }
        }

        public int tutorial1pack7coins
        {
            get { return (int)m_tutorial1pack7coins; }
            set { m_tutorial1pack7coins = value; }
        }
    }

    /// <summary>
    /// локи по машине
    /// </summary>
    public class PlayerCarLock : IDBMeta
    {
        /// <summary>
        /// Auto-properties with no SerializeField backing, so Unity serialization does not store
        /// them.
        /// </summary>
        public int id { get; set; }
        public int carId { get; set; }
        public bool locked { get; set; }
    }

    /// <summary>
    /// Default material and three colors for one wheel part. Each color has an XmlIgnore property
    /// for code and a string property that XmlSerializer writes as an attribute.
    /// </summary>
    [Serializable]
    public class DefaultColorsMeta
    {
        [SerializeField] 
        private int m_defaultMaterial = 1;

        [SerializeField]
        private Color m_defaultColor = Color.white;
        [SerializeField]
        private Color m_defaultSpecularColor = Color.white;
        [SerializeField]
        private Color m_defaultDuoColor = Color.white;

        [XmlIgnore]
        public int defaultMaterial { get => m_defaultMaterial;  set => m_defaultMaterial = value; }

        /// <summary>
        /// XML-facing alias that reads and writes the same field as defaultMaterial.
        /// </summary>
        [XmlAttribute("defaultMaterial"),DefaultValue(4)]
        public int xmlDefaultMaterial { get => defaultMaterial; set => defaultMaterial = value; }

        [XmlIgnore]
        public Color defaultColor { get => m_defaultColor; set => m_defaultColor = value; }

        /// <summary>
        /// Formatted and parsed by XmlTools. When ParseColor returns null, the main color falls
        /// back to grey, while the specular and duo colors below fall back to white.
        /// </summary>
        [XmlAttribute("defaultColor")]
        public string xmlDefaultColor
        {
            get { return XML.XmlTools.ColorToString(defaultColor); }
            set
            {
                var res = XML.XmlTools.ParseColor(value);
                defaultColor = res ?? Color.grey;
            }
        }     
        
        [XmlIgnore]
        public Color defaultSpecularColor { get => m_defaultSpecularColor; set => m_defaultSpecularColor = value; }

        [XmlAttribute("defaultSpecularColor")]
        public string xmlDefaultSpecularColor
        {
            get { return XML.XmlTools.ColorToString(defaultSpecularColor); }
            set
            {
                var res = XML.XmlTools.ParseColor(value);
                defaultSpecularColor = res ?? Color.white;
            }
        } 
        
        [XmlIgnore]
        public Color defaultDuoColor { get => m_defaultDuoColor; set => m_defaultDuoColor = value; }

        [XmlAttribute("defaultDuoColor")]
        public string xmlDefaultDuoColor
        {
            get { return XML.XmlTools.ColorToString(defaultDuoColor); }
            set
            {
                var res = XML.XmlTools.ParseColor(value);
                defaultDuoColor = res ?? Color.white;
            }
        } 
    }

    /// <summary>
    /// Дефолтные цвета для машин
    /// </summary>
    [Serializable]
    public class DefaultColorsGroupMeta
    {
        /// <summary>
        /// Each part gets its own instance, so none of them is null after construction.
        /// </summary>
        public DefaultColorsMeta defaultFrontRimColors = new DefaultColorsMeta();
        public DefaultColorsMeta defaultRearRimColors = new DefaultColorsMeta();
        public DefaultColorsMeta defaultFrontSpokeColors = new DefaultColorsMeta();
        public DefaultColorsMeta defaultRearSpokeColors = new DefaultColorsMeta();

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs; all four parts keep the
        /// DefaultColorsMeta initial values, material 1 and white colors.
        /// </summary>
        public DefaultColorsGroupMeta()
        {}
        
        /// <summary>
        /// Copies one material and color set into all four parts. Color is a struct, so each part
        /// holds its own copy, and later edits to one part leave the others unchanged.
        /// </summary>
        public DefaultColorsGroupMeta(int defaultMaterialId, Color mainColor, 
            Color specColor,  Color duoColor)
        {
            defaultFrontRimColors.defaultMaterial = defaultMaterialId;
            defaultFrontRimColors.defaultColor = mainColor;
            defaultFrontRimColors.defaultSpecularColor = specColor;
            defaultFrontRimColors.defaultDuoColor = duoColor;
            
            defaultRearRimColors.defaultMaterial = defaultMaterialId;
            defaultRearRimColors.defaultColor = mainColor;
            defaultRearRimColors.defaultSpecularColor = specColor;
            defaultRearRimColors.defaultDuoColor = duoColor;
            
            defaultFrontSpokeColors.defaultMaterial = defaultMaterialId;
            defaultFrontSpokeColors.defaultColor = mainColor;
            defaultFrontSpokeColors.defaultSpecularColor = specColor;
            defaultFrontSpokeColors.defaultDuoColor = duoColor;
            
            defaultRearSpokeColors.defaultMaterial = defaultMaterialId;
            defaultRearSpokeColors.defaultColor = mainColor;
            defaultRearSpokeColors.defaultSpecularColor = specColor;
            defaultRearSpokeColors.defaultDuoColor = duoColor;            
        }
    }
    
}
