using System;
using System.Collections.Generic;
using Utils.VinylLayerExtensions;
using VinylSystem;

// The vinyl presets (liveries) kept for one car: each a set of layers with its id and the time it was
// made. Saved in the car's settings; the vinyl screen shows them as slots.
[Serializable]
public class CarVilylsInfo : IEquatable<CarVilylsInfo>
{
    [Serializable]
    public class VinylPreset : IEquatable<VinylPreset>
    {
        public int id;
        // DateTime.ToBinary of when the preset was made or last changed
        public long time;
        public List<VinylLayer> layers = new List<VinylLayer>();

        public VinylPreset Copy()
        {
            var copy = new VinylPreset { id = id, time = time };
            if (layers != null)
            {
                foreach (VinylLayer layer in layers)
                {
                    copy.layers.Add(layer != null ? layer.Copy() : null);
                }
            }
            return copy;
        }

        public bool Equals(VinylPreset other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (id != other.id || time != other.time)
            {
                return false;
            }

            int count = layers != null ? layers.Count : 0;
            int otherCount = other.layers != null ? other.layers.Count : 0;
            if (count != otherCount)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (!layers[i].LayerEquals(other.layers[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VinylPreset);
        }

        public override int GetHashCode()
        {
            return id;
        }
    }

    // the last id given to a preset
    public int lastPresetId;

    public List<VinylPreset> presets = new List<VinylPreset>();

    // a new, empty preset with the next id, not yet kept (see AddPreset)
    public VinylPreset CreatePreset()
    {
        int maxId = lastPresetId;
        foreach (VinylPreset preset in presets)
        {
            if (preset != null && preset.id > maxId)
            {
                maxId = preset.id;
            }
        }
        lastPresetId = maxId + 1;
        return new VinylPreset { id = lastPresetId, time = DateTime.Now.ToBinary() };
    }

    public void AddPreset(VinylPreset preset)
    {
        if (preset != null && GetPreset(preset.id) == null)
        {
            presets.Add(preset);
        }
    }

    public bool RemovePreset(VinylPreset preset)
    {
        if (preset == null)
        {
            return false;
        }
        return presets.RemoveAll(p => p != null && p.id == preset.id) > 0;
    }

    public VinylPreset GetPreset(int id)
    {
        return presets.Find(p => p != null && p.id == id);
    }

    // the presets, in a list of their own (the caller may sort it or remove presets while going through it)
    public List<VinylPreset> GetPresetsList()
    {
        return presets.FindAll(p => p != null);
    }

    public CarVilylsInfo Copy()
    {
        var copy = new CarVilylsInfo { lastPresetId = lastPresetId };
        foreach (VinylPreset preset in presets)
        {
            if (preset != null)
            {
                copy.presets.Add(preset.Copy());
            }
        }
        return copy;
    }

    public bool Equals(CarVilylsInfo other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (lastPresetId != other.lastPresetId || presets.Count != other.presets.Count)
        {
            return false;
        }
        for (int i = 0; i < presets.Count; i++)
        {
            if (!Equals(presets[i], other.presets[i]))
            {
                return false;
            }
        }
        return true;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as CarVilylsInfo);
    }

    public override int GetHashCode()
    {
        return lastPresetId ^ presets.Count;
    }
}
