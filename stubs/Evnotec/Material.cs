// Stand-in for the processing engine's API: Material (PBR materials and images created from definitions and read back).
using System;

namespace UnityEngine.Evnotec.Material
{
    using UnityEngine.Evnotec.API;
    using UnityEngine.Evnotec.Core;
    using UnityEngine.Evnotec.Geom;

    // An image used by a material channel; tilling/offset in uv space.
    public struct MaterialTexture
    {
        public uint image;
        public Point2 offset, tilling;
    }

    public struct ColorOrTexture
    {
        public enum Type { ColorType, TextureType }
        public Type _type;
        public Color color;
        public MaterialTexture texture;
    }

    public struct CoeffOrTexture
    {
        public enum Type { CoeffType, TextureType }
        public Type _type;
        public double coeff;
        public MaterialTexture texture;
    }

    public class MaterialDefinition
    {
        public string name = "";
        public ColorOrTexture albedo, normal, emissive;
        public CoeffOrTexture metallic, roughness, ao, opacity;
        internal MaterialDefinition Copy() => (MaterialDefinition)MemberwiseClone();
    }

    // data: width * height pixels of componentsCount channels (bitsPerComponent each), rows from the bottom.
    public class ImageDefinition
    {
        public string name = "";
        public int width, height, componentsCount = 4, bitsPerComponent = 8;
        public ByteList data = new ByteList();

        internal ImageDefinition Copy(string newName)
        {
            var d = (ImageDefinition)MemberwiseClone();
            d.name = newName ?? "";
            d.data = new ByteList(data == null ? Array.Empty<byte>() : (byte[])data.list.Clone());
            return d;
        }
    }

    public class MaterialDefinitionList : TypedList<MaterialDefinition> { public MaterialDefinitionList() { } public MaterialDefinitionList(int n) : base(n) { } public MaterialDefinitionList(MaterialDefinition[] a) : base(a) { } }
    public class ImageDefinitionList : TypedList<ImageDefinition> { public ImageDefinitionList() { } public ImageDefinitionList(int n) : base(n) { } }
    public class MaterialList : TypedList<uint> { public MaterialList() { } public MaterialList(int n) : base(n) { } public MaterialList(uint[] a) : base(a) { } }
    public class ImageList : TypedList<uint> { public ImageList() { } public ImageList(int n) : base(n) { } }

    // Materials and images keep their definitions; their "Name" property is the definition's name.
    public class MaterialInterface : Utils.InterfaceBase
    {
        internal MaterialInterface(Store s) : base(s) { }

        public MaterialList CreateMaterialsFromDefinitions(MaterialDefinitionList materialDefinitions)
        {
            var r = new MaterialList(materialDefinitions.length);
            for (int i = 0; i < r.length; i++)
            {
                var d = materialDefinitions[i] ?? throw new ArgumentNullException(nameof(materialDefinitions));
                var e = Store.Add(new MaterialEntity());
                e.Def = d.Copy();
                e.Set("Name", d.name);
                r[i] = e.Id;
            }
            return r;
        }

        public MaterialDefinitionList GetMaterialDefinitions(MaterialList materials)
        {
            var r = new MaterialDefinitionList(materials.length);
            for (int i = 0; i < r.length; i++)
            {
                var e = Store.Get<MaterialEntity>(materials[i]);
                var d = e.Def.Copy();
                d.name = e.Get("Name") ?? "";
                r[i] = d;
            }
            return r;
        }

        public ImageList CreateImagesFromDefinitions(ImageDefinitionList imageDefinitions)
        {
            var r = new ImageList(imageDefinitions.length);
            for (int i = 0; i < r.length; i++)
            {
                var d = imageDefinitions[i] ?? throw new ArgumentNullException(nameof(imageDefinitions));
                if (d.data != null && d.data.length < d.width * d.height * d.componentsCount * (d.bitsPerComponent / 8))
                    throw new ArgumentException("Image '" + d.name + "': data smaller than width * height * components");
                var e = Store.Add(new ImageEntity());
                e.Def = d.Copy(d.name);
                e.Set("Name", d.name);
                r[i] = e.Id;
            }
            return r;
        }

        public ImageDefinition GetImageDefinition(uint image)
        {
            var e = Store.Get<ImageEntity>(image);
            return e.Def.Copy(e.Get("Name"));
        }
    }
}
