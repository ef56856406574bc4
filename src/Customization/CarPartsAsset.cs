using System;
using System.Collections.Generic;
using UnityEngine;

namespace Customization
{
    // The car-parts database baked into an asset (from the parts XMLs, by CarPartDatabase.ImportLocalXMLToAsset):
    // the parts, the part-slot names with their ids, and the next free slot id.
    [CreateAssetMenu(fileName = "CarPartsAsset", menuName = "Customization/Car parts asset")]
    public class CarPartsAsset : ScriptableObject
    {
        // a dictionary kept as two lists, the form the engine's serializer can store
        [Serializable]
        public class SlotMap : ISerializationCallbackReceiver
        {
            [SerializeField] private List<string> m_keys = new List<string>();
            [SerializeField] private List<int> m_values = new List<int>();

            // built from the lists on first use, so a copy made by Instantiate has it too
            [NonSerialized] private Dictionary<string, int> m_dictionary;

            public Dictionary<string, int> dictionary
            {
                get
                {
                    if (m_dictionary == null)
                    {
                        OnAfterDeserialize();
                    }
                    return m_dictionary;
                }
                set
                {
                    m_dictionary = value ?? new Dictionary<string, int>();
                    OnBeforeSerialize();
                }
            }

            public void OnBeforeSerialize()
            {
                if (m_dictionary == null)
                {
                    return;
                }
                m_keys.Clear();
                m_values.Clear();
                foreach (KeyValuePair<string, int> pair in m_dictionary)
                {
                    m_keys.Add(pair.Key);
                    m_values.Add(pair.Value);
                }
            }

            public void OnAfterDeserialize()
            {
                m_dictionary = new Dictionary<string, int>();
                int count = Math.Min(m_keys.Count, m_values.Count);
                for (int i = 0; i < count; i++)
                {
                    m_dictionary[m_keys[i]] = m_values[i];
                }
            }
        }

        public List<CarPart> partsDB = new List<CarPart>();

        public int slotIdCounter;

        public SlotMap slotMap = new SlotMap();
    }
}
