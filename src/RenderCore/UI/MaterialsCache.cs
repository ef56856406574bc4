using System.Collections.Generic;
using UnityEngine;

namespace RenderCore.UI
{
    // The modified materials of a kind of UI effect: graphics with the same base material and equal effect
    // parameters share one modified copy, which is destroyed when the last of them lets it go.
    public class MaterialsCache
    {
        private class Entry
        {
            public Material baseMaterial;
            public IMaterialParameters parameters;
            public Material material;
            public int references;
        }

        private readonly List<Entry> m_entries = new List<Entry>();

        public bool isUsed => m_entries.Count > 0;

        public int count => m_entries.Count;

        // the modified material for this base material and these parameters; each call takes a reference
        public Material Add(Material baseMaterial, IMaterialParameters parameters)
        {
            if (baseMaterial == null || parameters == null)
            {
                return baseMaterial;
            }

            foreach (Entry entry in m_entries)
            {
                if (entry.baseMaterial == baseMaterial && entry.parameters.Compare(parameters) && entry.material != null)
                {
                    entry.references++;
                    return entry.material;
                }
            }

            var material = new Material(baseMaterial);
            material.name = baseMaterial.name + " (Modified)";
            parameters.Modify(material);

            m_entries.Add(new Entry
            {
                baseMaterial = baseMaterial,
                parameters = parameters,
                material = material,
                references = 1
            });
            return material;
        }

        // lets go of one reference to a material given by Add
        public void Remove(Material material)
        {
            if (ReferenceEquals(material, null))
            {
                return;
            }

            for (int i = 0; i < m_entries.Count; i++)
            {
                Entry entry = m_entries[i];
                if (!ReferenceEquals(entry.material, material))
                {
                    continue;
                }

                entry.references--;
                if (entry.references <= 0)
                {
                    m_entries.RemoveAt(i);
                    if (entry.material != null)
                    {
                        Object.Destroy(entry.material);
                    }
                }
                return;
            }
        }
    }
}
