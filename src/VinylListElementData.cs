using Binding;
using DB.Meta;
using UnityEngine;

// A vinyl of the decal picker: its preview, loaded when first asked for and let go with ReleaseResources.
public class VinylListElementData : BaseIdentifiedListElementData
{
    public readonly TextureProperty preview = new TextureProperty();

    public VinylMeta meta { get; private set; }

    public VinylListElementData(VinylMeta meta) : base(meta.id)
    {
        this.meta = meta;
    }

    public void LoadResources()
    {
        if (preview.value == null)
        {
            preview.value = VinylMetaProvider.LoadPreviewTexture(meta.texturePath);
        }
    }

    public void ReleaseResources()
    {
        preview.value = null;
    }
}
