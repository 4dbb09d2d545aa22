/*
 * Static converters in both directions between Unity objects and the EvnoTec API's definition
 * types. Outgoing material conversion relies on a caller-built textureMap from Unity textures to
 * image ids, and any texture missing from it falls back to a uniform colour or coefficient.
 * Incoming conversion reads definitions through an EvnotecAPI and records each Material and
 * Texture2D it creates in entityToObject under its id, so passing one dictionary across calls
 * reuses them. Meshes travel as shared triangle, quad, line and point lists, with dressed polys
 * marking each submesh's range in them.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Evnotec.API;
using UnityEngine.Evnotec.Core;
using UnityEngine.Evnotec.Geom;
using UnityEngine.Evnotec.Material;
using UnityEngine.Evnotec.Polygonal;
using UnityEngine.Rendering;

namespace UnityEngine.Evnotec.UnitySDK
{
    using Material = UnityEngine.Material;

    /// <summary>
    /// Conversions between Unity Engine objects and EvnoTec definitions: colours, matrices,
    /// bounds, meshes, images and materials. Both sides share the same axes (x right, y up,
    /// z forward) and the same column-vector matrices, so no axis flip is applied; the scale
    /// factor only scales positions and translations.
    /// </summary>
    public static class Conversions
    {
        #region Colours

        /// <summary>
        /// Alpha is dropped here; ToUnity below restores it from its alpha parameter, which
        /// defaults to opaque.
        /// </summary>
        public static Core.Color ToEvnotec(Color color)
        {
            return new Core.Color(color.r, color.g, color.b);
        }

        public static Color ToUnity(Core.Color color, float alpha = 1f)
        {
            return new Color((float)color.r, (float)color.g, (float)color.b, alpha);
        }

        /// <summary>
        /// A distinct colour per id: the id is mixed by an odd multiplier (a bijection on uint) and
        /// its three high bytes become red, green and blue, so neighbouring ids get far apart colours.
        /// </summary>
        public static Color IntToColor(uint value)
        {
            // unchecked lets the product wrap around 2^32 instead of throwing in a checked
            // context. Id 0 always maps to black.
            uint h = unchecked(value * 2654435761u);
            // Red takes bits 24 to 31, green 16 to 23 and blue 8 to 15. The low byte is not used,
            // since it depends only on the id's own low byte.
            return new Color(((h >> 24) & 0xFF) / 255f, ((h >> 16) & 0xFF) / 255f, ((h >> 8) & 0xFF) / 255f, 1f);
        }

        #endregion

        #region Matrices and bounds

        /// <summary>
        /// Element by element copy (tab[row, column] = m[row, column]); the translation column is
        /// multiplied by scaleFactor.
        /// </summary>
        public static Matrix4 ToEvnotec(this Matrix4x4 matrix, float scaleFactor = 1f)
        {
            var result = new Matrix4();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    result.tab[r, c] = matrix[r, c];
            // Only rows 0 to 2 of column 3 are scaled, so rotation, scale and the bottom row stay
            // as they are. Example: translation (2, 0, 1) with factor 0.01 becomes (0.02, 0,
            // 0.01).
            for (int r = 0; r < 3; r++)
                result.tab[r, 3] *= scaleFactor;
            return result;
        }

        public static Matrix4x4 ToUnity(this Matrix4 matrix, float scaleFactor = 1f)
        {
            var result = Matrix4x4.identity;
            // A null matrix gives identity instead of throwing.
            if (matrix == null)
                return result;
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    result[r, c] = (float)matrix.tab[r, c];
            // This uses the same translation-only scaling as ToEvnotec, so converting out with
            // factor s and back with 1/s restores the matrix.
            result.m03 *= scaleFactor;
            result.m13 *= scaleFactor;
            result.m23 *= scaleFactor;
            return result;
        }

        /// <summary>
        /// Splits a TRS matrix. A mirrored matrix (negative determinant) gets a negative x scale.
        /// </summary>
        public static void GetTRS(this Matrix4x4 matrix, out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            // Column 3 is the translation, and columns 0 to 2 are the scaled basis axes, so their
            // lengths are the scales. Example: a column 0 of (0, 0, 2) gives an x scale of 2.
            position = matrix.GetColumn(3);
            Vector3 x = matrix.GetColumn(0), y = matrix.GetColumn(1), z = matrix.GetColumn(2);
            scale = new Vector3(x.magnitude, y.magnitude, z.magnitude);
            // Lengths lose the sign, and a negative determinant means an odd number of mirrored
            // axes. The whole mirror is put on x, because one flipped axis with a matching
            // rotation gives the same matrix.
            if (matrix.determinant < 0f)
                scale.x = -scale.x;
            // LookRotation rebuilds the rotation from the forward (z) and up (y) axes only, so
            // column 0's direction and any shear are not used. A zero-length y or z gives
            // identity.
            rotation = y.sqrMagnitude > 0f && z.sqrMagnitude > 0f ? Quaternion.LookRotation(z, y) : Quaternion.identity;
        }

        /// <summary>
        /// Sets the local position, rotation and scale from a local TRS matrix.
        /// </summary>
        public static void SetFromLocalMatrix(this Transform transform, Matrix4x4 matrix)
        {
            // The values are written as local values, so the matrix must be relative to the parent
            // transform.
            matrix.GetTRS(out var position, out var rotation, out var scale);
            transform.localPosition = position;
            transform.localRotation = rotation;
            transform.localScale = scale;
        }

        /// <summary>
        /// The inverse bind matrices of a skinned mesh, one per bone.
        /// </summary>
        public static Matrix4List GetBindPoseFromMesh(Mesh mesh)
        {
            // A null mesh gives an empty list.
            var bindposes = mesh != null ? mesh.bindposes : Array.Empty<Matrix4x4>();
            var result = new Matrix4List(bindposes.Length);
            for (int i = 0; i < bindposes.Length; i++)
                result[i] = bindposes[i].ToEvnotec();
            return result;
        }

        public static Bounds ToUnity(this AABB aabb, float scaleFactor = 1f)
        {
            var bounds = new Bounds();
            // Both corners are scaled, so the box's centre and size scale alike.
            bounds.SetMinMax(ToVector3(aabb.low, scaleFactor), ToVector3(aabb.high, scaleFactor));
            return bounds;
        }

        /// <summary>
        /// The axis-aligned box around the eight transformed corners.
        /// </summary>
        public static Bounds Transform(this Bounds bounds, Matrix4x4 matrix)
        {
            Vector3 min = bounds.min, max = bounds.max;
            // The first corner (i = 0, all minima) seeds a zero-size box at its transformed point,
            // and the other seven are encapsulated. Bit 0 of i picks x, bit 1 picks y and bit 2
            // picks z: i = 5 is (max.x, min.y, max.z). A rotated box therefore grows to enclose
            // its turned corners.
            var result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                result.Encapsulate(matrix.MultiplyPoint3x4(corner));
            }
            return result;
        }

        /// <summary>
        /// World bounds of the meshes rendered by the object and its children (inactive ones too
        /// when includeInactive). Without any mesh: a zero-size box at the object's position.
        /// </summary>
        public static Bounds GetBounds(this GameObject gameObject, bool includeInactive)
        {
            // found records whether any mesh has been seen. The first mesh's box replaces the
            // zero-size start, so the object's own position is not forced into the result.
            var found = false;
            var result = new Bounds(gameObject.transform.position, Vector3.zero);
            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(includeInactive))
            {
                Mesh mesh = null;
                // A skinned renderer holds its mesh itself; other renderers need a MeshFilter on
                // the same object, and a renderer with neither is skipped.
                if (renderer is SkinnedMeshRenderer skinned)
                    mesh = skinned.sharedMesh;
                else if (renderer.TryGetComponent<MeshFilter>(out var filter))
                    mesh = filter.sharedMesh;
                if (mesh == null)
                    continue;

                // The renderer's localToWorldMatrix includes all parent transforms, so each box
                // lands in world space.
                var bounds = mesh.bounds.Transform(renderer.transform.localToWorldMatrix);
                if (found)
                    result.Encapsulate(bounds);
                else
                    result = bounds;
                found = true;
            }
            return result;
        }

        #endregion

        #region Meshes

        /// <summary>
        /// Builds a mesh definition. Submesh j gets the external id firstExternalId + j and the
        /// material materials[j] (0 when missing): triangle and quad submeshes become dressed
        /// polys, line and line strip submeshes become lines (vertex index pairs), and the
        /// vertices of point submeshes become points. Per-vertex normals, uv channels and bone
        /// weights are copied when the mesh has them.
        /// </summary>
        public static MeshDefinition ToEvnotec(Mesh mesh, uint[] materials = null, uint firstExternalId = 1)
        {
            var definition = new MeshDefinition();
            // mesh.vertices returns a copy, so it is read once and reused by the point submeshes
            // below.
            var vertices = mesh.vertices;
            var n = vertices.Length;

            definition.vertices = new Point3List(Array.ConvertAll(vertices, v => ToPoint3(v)));

            var normals = mesh.normals;
            // Normals are kept only when there is exactly one per vertex; a mesh without normals
            // returns an empty array and is skipped.
            if (normals.Length == n)
                definition.normals = new Point3List(Array.ConvertAll(normals, v => ToPoint3(v)));

            var channels = new List<int>();
            var uvs = new List<Point2List>();
            var uv = new List<Vector2>();
            // A Unity mesh has uv channels 0 to 7. Channel numbers are recorded beside the lists,
            // so gaps survive: a mesh with only uv0 and uv2 gives channels [0, 2].
            for (int channel = 0; channel < 8; channel++)
            {
                // GetUVs refills the reused list; an absent channel leaves it empty, so its count
                // differs from n and the channel is skipped.
                mesh.GetUVs(channel, uv);
                if (n == 0 || uv.Count != n)
                    continue;
                channels.Add(channel);
                uvs.Add(new Point2List(uv.ConvertAll(p => new Point2(p.x, p.y)).ToArray()));
            }
            definition.uvChannels = new IntList(channels.ToArray());
            definition.uvs = new Point2ListList(uvs.ToArray());

            var boneWeights = mesh.boneWeights;
            if (n > 0 && boneWeights.Length == n)
            {
                // Four bone indices per vertex are flattened: vertex i uses slots 4i to 4i+3, so
                // vertex 2 uses slots 8 to 11. Its four weights go into one Point4.
                var indices = new int[n * 4];
                var weights = new Point4[n];
                for (int i = 0; i < n; i++)
                {
                    var w = boneWeights[i];
                    indices[i * 4] = w.boneIndex0;
                    indices[i * 4 + 1] = w.boneIndex1;
                    indices[i * 4 + 2] = w.boneIndex2;
                    indices[i * 4 + 3] = w.boneIndex3;
                    weights[i] = new Point4(w.weight0, w.weight1, w.weight2, w.weight3);
                }
                definition.jointIndices = new IntList(indices);
                definition.jointWeights = new Point4List(weights);
            }

            var triangles = new List<int>();
            var quads = new List<int>();
            var polys = new List<DressedPoly>();
            var lines = new List<StylizedLine>();
            var points = new List<Point3>();
            // All submeshes share one triangle list and one quad list, and each dressed poly
            // records where its part starts. firstTri and firstQuad count primitives, not indices.
            for (int j = 0; j < mesh.subMeshCount; j++)
            {
                var indices = mesh.GetIndices(j);
                var externalId = firstExternalId + (uint)j;
                var material = materials != null && j < materials.Length ? materials[j] : 0u;
                switch (mesh.GetTopology(j))
                {
                    case MeshTopology.Triangles:
                        // Example: after a first submesh of 6 triangle indices, the next triangle
                        // submesh gets firstTri 2. firstQuad records the current quad position
                        // too.
                        polys.Add(new DressedPoly { material = material, externalId = externalId, firstTri = triangles.Count / 3, triCount = indices.Length / 3, firstQuad = quads.Count / 4 });
                        triangles.AddRange(indices);
                        break;
                    case MeshTopology.Quads:
                        polys.Add(new DressedPoly { material = material, externalId = externalId, firstTri = triangles.Count / 3, firstQuad = quads.Count / 4, quadCount = indices.Length / 4 });
                        quads.AddRange(indices);
                        break;
                    case MeshTopology.Lines:
                    case MeshTopology.LineStrip:
                        var pairs = indices;
                        // A strip a-b-c-d becomes the pairs a-b, b-c and c-d: k indices give k-1
                        // segments, and fewer than two indices give none.
                        if (mesh.GetTopology(j) == MeshTopology.LineStrip)
                        {
                            pairs = new int[Math.Max(0, indices.Length - 1) * 2];
                            for (int i = 0; i + 1 < indices.Length; i++)
                            {
                                pairs[i * 2] = indices[i];
                                pairs[i * 2 + 1] = indices[i + 1];
                            }
                        }
                        // Line style is fixed at opaque white with width 1, and the submesh's
                        // material is not carried over for lines.
                        lines.Add(new StylizedLine { lines = new IntList(pairs), color = new ColorAlpha(1, 1, 1, 1), width = 1, externalId = externalId });
                        break;
                    case MeshTopology.Points:
                        // Point submeshes copy vertex positions, so a vertex used as a point
                        // appears both in vertices and in points. Points keep neither an external
                        // id nor a material.
                        foreach (var index in indices)
                            points.Add(ToPoint3(vertices[index]));
                        break;
                }
            }
            // The shared lists are written only after every submesh is placed, so each poly's
            // offsets refer to the final contents.
            definition.triangles = new IntList(triangles.ToArray());
            definition.quadrangles = new IntList(quads.ToArray());
            definition.dressedPolys = new DressedPolyList(polys.ToArray());
            definition.lines = new StylizedLineList(lines.ToArray());
            definition.points = new Point3List(points.ToArray());
            return definition;
        }

        /// <summary>
        /// Rewrites mesh from a definition, positions scaled by scaleFactor. Submeshes come in
        /// definition order: one per dressed poly (quads kept as quads when the poly has only
        /// quads, triangulated otherwise), one per line, then one points submesh whose vertices
        /// are appended after the definition's vertices. Joints give bone weights and bind poses.
        /// </summary>
        public static Mesh ToUnity(MeshDefinition meshDefinition, Mesh mesh, float scaleFactor = 1f, string name = null)
        {
            // Point positions are appended after the definition's vertices, so the Unity mesh has
            // n + pointCount vertices. Normals, uvs and bone weights are filled only for the first
            // n, leaving the point entries at their zero defaults.
            var n = Length(meshDefinition.vertices);
            var pointCount = Length(meshDefinition.points);
            var total = n + pointCount;

            mesh.Clear();
            if (name != null)
                mesh.name = name;
            // This is set before any indices are written. 65535 is the largest index a 16-bit
            // buffer holds, so 70,000 vertices, for example, need 32-bit indices.
            mesh.indexFormat = total > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;

            var vertices = new Vector3[total];
            for (int i = 0; i < n; i++)
                vertices[i] = ToVector3(meshDefinition.vertices[i], scaleFactor);
            for (int i = 0; i < pointCount; i++)
                vertices[n + i] = ToVector3(meshDefinition.points[i], scaleFactor);
            mesh.vertices = vertices;

            // Normals count only when there is one per definition vertex; otherwise they are
            // recomputed at the end for meshes with faces.
            var hasNormals = n > 0 && Length(meshDefinition.normals) == n;
            if (hasNormals)
            {
                var normals = new Vector3[total];
                for (int i = 0; i < n; i++)
                    normals[i] = ToVector3(meshDefinition.normals[i], 1f);
                mesh.normals = normals;
            }

            for (int k = 0; k < Length(meshDefinition.uvChannels) && k < Length(meshDefinition.uvs); k++)
            {
                var list = meshDefinition.uvs[k];
                var channel = meshDefinition.uvChannels[k];
                // A list of the wrong length, or a channel number outside Unity's 0 to 7, is
                // skipped instead of throwing.
                if (Length(list) != n || channel < 0 || channel > 7)
                    continue;
                var uv = new Vector2[total];
                for (int i = 0; i < n; i++)
                    uv[i] = new Vector2((float)list[i].x, (float)list[i].y);
                mesh.SetUVs(channel, uv);
            }

            // Bone data needs exactly four indices and one weight set per vertex; the point
            // vertices get empty BoneWeight entries.
            if (n > 0 && Length(meshDefinition.jointIndices) == n * 4 && Length(meshDefinition.jointWeights) == n)
            {
                var boneWeights = new BoneWeight[total];
                for (int i = 0; i < n; i++)
                {
                    var w = meshDefinition.jointWeights[i];
                    boneWeights[i] = new BoneWeight
                    {
                        boneIndex0 = meshDefinition.jointIndices[i * 4], boneIndex1 = meshDefinition.jointIndices[i * 4 + 1],
                        boneIndex2 = meshDefinition.jointIndices[i * 4 + 2], boneIndex3 = meshDefinition.jointIndices[i * 4 + 3],
                        weight0 = (float)w.x, weight1 = (float)w.y, weight2 = (float)w.z, weight3 = (float)w.w
                    };
                }
                mesh.boneWeights = boneWeights;
            }
            // Bind pose translations are scaled like the vertices, so skinned positions stay in
            // the same units.
            var bindposes = new Matrix4x4[Length(meshDefinition.inverseBindMatrices)];
            for (int i = 0; i < bindposes.Length; i++)
                bindposes[i] = meshDefinition.inverseBindMatrices[i].ToUnity(scaleFactor);
            mesh.bindposes = bindposes;

            var polyCount = Length(meshDefinition.dressedPolys);
            var lineCount = Length(meshDefinition.lines);
            // Submesh slots hold the polys first (0 to polyCount-1), then the lines, then at most
            // one points submesh. Example: 2 polys, 1 line and some points give 4 submeshes, with
            // the line at slot 2 and the points at slot 3.
            mesh.subMeshCount = polyCount + lineCount + (pointCount > 0 ? 1 : 0);

            for (int i = 0; i < polyCount; i++)
            {
                var poly = meshDefinition.dressedPolys[i];
                // A poly made only of quads stays a quad submesh; a triangle poly or a mixed poly
                // becomes triangles.
                if (poly.triCount == 0 && poly.quadCount > 0)
                {
                    mesh.SetIndices(Slice(meshDefinition.quadrangles, poly.firstQuad * 4, poly.quadCount * 4), MeshTopology.Quads, i);
                    continue;
                }
                var indices = new List<int>(Slice(meshDefinition.triangles, poly.firstTri * 3, poly.triCount * 3));
                var quads = Slice(meshDefinition.quadrangles, poly.firstQuad * 4, poly.quadCount * 4);
                for (int q = 0; q + 3 < quads.Length; q += 4)
                    indices.AddRange(new[] { quads[q], quads[q + 1], quads[q + 2], quads[q], quads[q + 2], quads[q + 3] });
                mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, i);
            }

            for (int i = 0; i < lineCount; i++)
            {
                var line = meshDefinition.lines[i].lines;
                // A null index list still gets an empty submesh, so later slot numbers stay
                // aligned.
                mesh.SetIndices(line != null ? (int[])line.list.Clone() : Array.Empty<int>(), MeshTopology.Lines, polyCount + i);
            }

            if (pointCount > 0)
            {
                var indices = new int[pointCount];
                // Point indices address the appended vertices: with n = 100, point 0 is vertex
                // 100.
                for (int i = 0; i < pointCount; i++)
                    indices[i] = n + i;
                mesh.SetIndices(indices, MeshTopology.Points, polyCount + lineCount);
            }

            // Normals are recomputed only when there are faces, so line-only and point-only meshes
            // get none.
            if (!hasNormals && Length(meshDefinition.triangles) + Length(meshDefinition.quadrangles) > 0)
                mesh.RecalculateNormals();
            // Bounds are recomputed because the vertices were all replaced after Clear.
            mesh.RecalculateBounds();
            return mesh;
        }

        #endregion

        #region Images

        /// <summary>
        /// 8-bit pixels, rows from the bottom as GetPixels32 gives them: RGBA, or RGB for a normal
        /// map (its alpha carries no colour).
        /// </summary>
        public static ImageDefinition ToEvnotecDefinition(Texture2D texture, bool isNormalMap = false)
        {
            // GetPixels32 needs a CPU-readable texture.
            var pixels = texture.GetPixels32();
            var components = isNormalMap ? 3 : 4;
            // Example: a 4x4 normal map gives 16 pixels x 3 = 48 bytes, and the same texture read
            // as colour gives 64.
            var data = new byte[pixels.Length * components];
            for (int i = 0; i < pixels.Length; i++)
            {
                var o = i * components;
                data[o] = pixels[i].r;
                data[o + 1] = pixels[i].g;
                data[o + 2] = pixels[i].b;
                if (components == 4)
                    data[o + 3] = pixels[i].a;
            }

            return new ImageDefinition
            {
                name = texture.name,
                width = texture.width,
                height = texture.height,
                componentsCount = components,
                bitsPerComponent = 8,
                data = new ByteList(data)
            };
        }

        /// <summary>
        /// An RGBA32 texture from an image of 1 (grey), 2 (grey, alpha), 3 (RGB) or 4 (RGBA)
        /// components; wider components keep their most significant byte.
        /// </summary>
        public static Texture2D ToUnity(ImageDefinition image)
        {
            // Zero sizes are raised to 1 so the texture can still be created.
            var texture = new Texture2D(Math.Max(1, image.width), Math.Max(1, image.height), TextureFormat.RGBA32, false);
            texture.name = image.name;

            // Zero components or a bit depth under 8 both fall back to 1.
            var components = Math.Max(1, image.componentsCount);
            var bytes = Math.Max(1, image.bitsPerComponent / 8);
            var data = image.data != null ? image.data.list : Array.Empty<byte>();
            var pixels = new Color32[texture.width * texture.height];
            // The loop stops at the first pixel whose bytes would run past the data. Later pixels
            // keep Color32's default, which is transparent black.
            for (int i = 0; i < pixels.Length && (i + 1) * components * bytes <= data.Length; i++)
            {
                // o points at the last byte of the pixel's first component, and later components
                // sit a whole component's width further on. Example: RGB at 16 bits, pixel 1 gives
                // o = 1*3*2 + 1 = 7, then 9 and 11.
                int o = i * components * bytes + bytes - 1;
                byte c0 = data[o];
                byte c1 = components > 1 ? data[o + bytes] : c0;
                byte c2 = components > 2 ? data[o + 2 * bytes] : c0;
                // Alpha is the second component for grey with alpha and the fourth for RGBA;
                // otherwise it is opaque 255.
                byte a = components == 2 ? c1 : components > 3 ? data[o + 3 * bytes] : (byte)255;
                // One- and two-component images spread the grey value to red, green and blue.
                pixels[i] = components < 3 ? new Color32(c0, c0, c0, a) : new Color32(c0, c1, c2, a);
            }
            texture.SetPixels32(pixels);
            // Apply uploads the pixels set above to the texture.
            texture.Apply();
            return texture;
        }

        #endregion

        #region Materials

        public static void SetBakeComputeShader(ComputeShader computeShader)
        {
            // This is set on the BakedMaterial type, not on a single material.
            BakedMaterial.computeShader = computeShader;
        }

        /// <summary>
        /// Reads the built-in (Standard) properties of a Unity material, or their URP names.
        /// Textures are referenced only when textureMap knows their image.
        /// </summary>
        public static MaterialDefinition ToEvnotecDefinition(Material material, Dictionary<Texture2D, uint> textureMap)
        {
            // FirstProperty takes the first name the shader has, so the Standard name wins when
            // both exist. A shader with neither name gives white.
            var colorProperty = FirstProperty(material, "_Color", "_BaseColor");
            var color = colorProperty != null ? material.GetColor(colorProperty) : Color.white;
            var definition = new MaterialDefinition { name = material.name };

            definition.albedo = TryGetTexture(material, textureMap, out var albedo, "_MainTex", "_BaseMap")
                ? TextureChannel(albedo) : ColorChannel(color);
            // Opacity always comes from the colour's alpha, even when the albedo is a texture.
            definition.opacity = CoeffChannel(color.a);
            // Without a mapped normal texture, the normal channel is black.
            definition.normal = TryGetTexture(material, textureMap, out var normal, "_BumpMap")
                ? TextureChannel(normal) : ColorChannel(Color.black);

            // The metallic texture, when mapped, takes priority over the _Metallic float, which
            // defaults to 0 if absent.
            var metallicProperty = FirstProperty(material, "_Metallic");
            definition.metallic = TryGetTexture(material, textureMap, out var metallic, "_MetallicGlossMap")
                ? CoeffTexture(metallic) : CoeffChannel(metallicProperty != null ? material.GetFloat(metallicProperty) : 0f);

            var smoothnessProperty = FirstProperty(material, "_Glossiness", "_Smoothness");
            // Roughness is 1 minus smoothness: a smoothness of 0.8 gives 0.2, and with no
            // smoothness property the roughness is 0.5.
            definition.roughness = CoeffChannel(1f - (smoothnessProperty != null ? material.GetFloat(smoothnessProperty) : 0.5f));

            // Without a mapped occlusion texture, the occlusion coefficient is 1.
            definition.ao = TryGetTexture(material, textureMap, out var ao, "_OcclusionMap")
                ? CoeffTexture(ao) : CoeffChannel(1f);

            var emissionProperty = FirstProperty(material, "_EmissionColor");
            // Without a mapped emission texture, the emission colour property is used, or black if
            // the shader has none.
            definition.emissive = TryGetTexture(material, textureMap, out var emissive, "_EmissionMap")
                ? TextureChannel(emissive) : ColorChannel(emissionProperty != null ? material.GetColor(emissionProperty) : Color.black);

            return definition;
        }

        /// <summary>
        /// A baked material: uniform maps are sent as colours or coefficients, the others as the
        /// images textureMap gives for their textures.
        /// </summary>
        internal static MaterialDefinition ToEvnotecDefinition(BakedMaterial bakedMaterial, Dictionary<Texture2D, uint> textureMap)
        {
            // The name is empty when the baked material has no input material.
            var definition = new MaterialDefinition
            {
                name = bakedMaterial.inputMaterial != null ? bakedMaterial.inputMaterial.name : ""
            };

            // A texture channel whose texture is not in textureMap falls back to the value given
            // here: white albedo, black emission, roughness 0.5, metallic 0 and full opacity.
            definition.albedo = Baked(bakedMaterial.albedo, textureMap, Color.white);
            definition.emissive = Baked(bakedMaterial.emissive, textureMap, Color.black);
            definition.normal = TryGetImage(bakedMaterial.normal, textureMap, out var normal)
                ? TextureChannel(normal) : ColorChannel(Color.black);
            definition.ao = TryGetImage(bakedMaterial.ao, textureMap, out var ao)
                ? CoeffTexture(ao) : CoeffChannel(1f);
            definition.roughness = Baked(bakedMaterial.roughness, textureMap, 0.5f);
            definition.metallic = Baked(bakedMaterial.metallic, textureMap, 0f);
            definition.opacity = Baked(bakedMaterial.opacity, textureMap, 1f);
            return definition;
        }

        public static Material[] ToUnity(MaterialList materials, EvnotecAPI api, Dictionary<uint, Object> entityToObject, Shader overrideShader = null, bool specularWorkflow = false)
        {
            // Each material is converted with no custom shader setup; the shared dictionary makes
            // repeated ids map to one Material.
            var result = new Material[materials.length];
            for (int i = 0; i < result.Length; i++)
                result[i] = ToUnityMaterial(materials[i], api, entityToObject, overrideShader, specularWorkflow);
            return result;
        }

        /// <summary>
        /// A Unity material from an EvnoTec material (null for id 0). Materials and images already
        /// converted are taken back from entityToObject, new ones are recorded there. The shader
        /// is overrideShader or the pipeline's default (specular setup when specularWorkflow).
        /// A CustomMaterialSetup binding for that shader's name redirects each standard
        /// property: its PropertyBinding maps a custom property to the standard one it stands for.
        /// </summary>
        public static Material ToUnityMaterial(uint material, EvnotecAPI api, Dictionary<uint, Object> entityToObject, Shader overrideShader = null, bool specularWorkflow = false, CustomMaterialSetup customMaterialSetup = null)
        {
            // Id 0 means no material.
            if (material == 0)
                return null;
            // With a null dictionary a fresh one is made, so nothing is reused across separate
            // calls.
            entityToObject ??= new Dictionary<uint, Object>();
            // An id already mapped to some other kind of object is converted again, and its entry
            // is overwritten below.
            if (entityToObject.TryGetValue(material, out var known) && known is Material knownMaterial)
                return knownMaterial;

            // One definition is fetched through a one-element list, and its first entry is taken.
            var definition = api.Material.GetMaterialDefinitions(new MaterialList(new[] { material }))[0];
            var shader = overrideShader != null ? overrideShader : ShaderUtilities.GetDefaultShader(!specularWorkflow);
            var result = new Material(shader) { name = definition.name };

            ShaderConversion binding = null;
            // The binding is looked up by the chosen shader's name; without one, the standard
            // property names are written directly.
            if (customMaterialSetup != null && customMaterialSetup.ShaderConversionBindings != null && shader != null)
                customMaterialSetup.ShaderConversionBindings.TryGetValue(shader.name, out binding);
            var writer = new PropertyWriter { material = result, binding = binding, api = api, entityToObject = entityToObject };

            // Only a coefficient opacity is applied; an opacity texture leaves opacity at 1, so
            // transparency is not switched on.
            var opacity = definition.opacity._type == CoeffOrTexture.Type.CoeffType ? (float)definition.opacity.coeff : 1f;
            if (definition.albedo._type == ColorOrTexture.Type.TextureType)
            {
                writer.SetTexture("_MainTex", definition.albedo.texture);
                // A textured albedo gets a white tint, so the texture shows unchanged, with the
                // opacity carried in alpha.
                writer.SetColor("_Color", new Color(1f, 1f, 1f, opacity));
            }
            else
            {
                writer.SetColor("_Color", ToUnity(definition.albedo.color, opacity));
            }
            // Any opacity below 1, for example 0.5, switches the material to the transparent mode
            // and render queue.
            if (opacity < 1f)
            {
                writer.SetFloat("_Mode", 3f); // Transparent
                result.renderQueue = 3000; // the transparent queue
            }

            if (definition.normal._type == ColorOrTexture.Type.TextureType)
            {
                writer.SetTexture("_BumpMap", definition.normal.texture);
                // Keywords are set on the material itself; the binding maps only property names.
                result.EnableKeyword("_NORMALMAP");
            }

            var metallicIsTexture = definition.metallic._type == CoeffOrTexture.Type.TextureType;
            if (specularWorkflow)
            {
                if (metallicIsTexture)
                {
                    writer.SetTexture("_SpecGlossMap", definition.metallic.texture);
                    result.EnableKeyword("_SPECGLOSSMAP");
                }
                else
                {
                    // In the specular setup, the metallic coefficient becomes a grey specular
                    // colour: 0.3 gives (0.3, 0.3, 0.3).
                    var grey = (float)definition.metallic.coeff;
                    writer.SetColor("_SpecColor", new Color(grey, grey, grey, 1f));
                }
            }
            else if (metallicIsTexture)
            {
                writer.SetTexture("_MetallicGlossMap", definition.metallic.texture);
                result.EnableKeyword("_METALLICGLOSSMAP");
            }
            else
            {
                writer.SetFloat("_Metallic", (float)definition.metallic.coeff);
            }

            // Unity takes smoothness (1 - roughness); a roughness texture has no slot of its own
            // there (smoothness lives in the metallic map's alpha), so only the coefficient is kept.
            if (definition.roughness._type == CoeffOrTexture.Type.CoeffType)
                writer.SetFloat("_Glossiness", 1f - (float)definition.roughness.coeff);

            // Without an occlusion texture, no occlusion property is written.
            if (definition.ao._type == CoeffOrTexture.Type.TextureType)
                writer.SetTexture("_OcclusionMap", definition.ao.texture);

            if (definition.emissive._type == ColorOrTexture.Type.TextureType)
            {
                writer.SetTexture("_EmissionMap", definition.emissive.texture);
                // A white emission colour lets the emission map's colours pass through unchanged.
                writer.SetColor("_EmissionColor", Color.white);
                result.EnableKeyword("_EMISSION");
            }
            else
            {
                var emission = ToUnity(definition.emissive.color);
                writer.SetColor("_EmissionColor", emission);
                // Emission is enabled only for a non-black colour: (0, 0.1, 0) enables it, while
                // black leaves it off.
                if (Mathf.Max(emission.r, Mathf.Max(emission.g, emission.b)) > 0f)
                    result.EnableKeyword("_EMISSION");
            }

            // The material is recorded under its id, so later calls with this dictionary return
            // the same Material.
            entityToObject[material] = result;
            return result;
        }

        /// <summary>
        /// Writes standard properties into a material, through a custom shader binding when there
        /// is one; images become textures once per EvnoTec image.
        /// </summary>
        private struct PropertyWriter
        {
            public Material material;
            /// <summary>
            /// Null when the shader has no custom binding.
            /// </summary>
            public ShaderConversion binding;
            public EvnotecAPI api;
            /// <summary>
            /// Shared with ToUnityMaterial, so materials and images decoded here are reused by
            /// later calls.
            /// </summary>
            public Dictionary<uint, Object> entityToObject;

            private List<string> Names(string standard)
            {
                // PropertyBinding maps a custom name to a standard name, so this is a reverse
                // lookup. Every custom property bound to the standard one is written: two custom
                // slots both bound to _Color both get the colour.
                var names = new List<string>();
                if (binding != null && binding.PropertyBinding != null)
                    foreach (var pair in binding.PropertyBinding)
                        if (pair.Value == standard)
                            names.Add(pair.Key);
                // A standard property that no custom property is bound to is written under its own
                // name, even when a binding exists.
                if (names.Count == 0)
                    names.Add(standard);
                return names;
            }

            public void SetColor(string standard, Color value)
            {
                foreach (var name in Names(standard)) material.SetColor(name, value);
            }

            public void SetFloat(string standard, float value)
            {
                foreach (var name in Names(standard)) material.SetFloat(name, value);
            }

            public void SetTexture(string standard, MaterialTexture texture)
            {
                Texture2D unityTexture = null;
                // Image id 0 means no image: the slot is set to null, while tiling and offset are
                // still written.
                if (texture.image != 0)
                {
                    if (entityToObject.TryGetValue(texture.image, out var known) && known is Texture2D knownTexture)
                    {
                        unityTexture = knownTexture;
                    }
                    else
                    {
                        // Each image is decoded once per dictionary, and later textures with the
                        // same id reuse the result.
                        unityTexture = ToUnity(api.Material.GetImageDefinition(texture.image));
                        entityToObject[texture.image] = unityTexture;
                    }
                }

                // An unset tiling (0, 0) means no tiling.
                var tiling = texture.tilling.x == 0 && texture.tilling.y == 0
                    ? Vector2.one : new Vector2((float)texture.tilling.x, (float)texture.tilling.y);
                foreach (var name in Names(standard))
                {
                    material.SetTexture(name, unityTexture);
                    material.SetTextureScale(name, tiling);
                    material.SetTextureOffset(name, new Vector2((float)texture.offset.x, (float)texture.offset.y));
                }
            }
        }

        /// <summary>
        /// Returns null when the shader has none of the names.
        /// </summary>
        private static string FirstProperty(Material material, params string[] names)
        {
            foreach (var name in names)
                if (material.HasProperty(name))
                    return name;
            return null;
        }

        private static bool TryGetTexture(Material material, Dictionary<Texture2D, uint> textureMap, out MaterialTexture texture, params string[] properties)
        {
            texture = default;
            foreach (var property in properties)
            {
                // Properties the shader lacks, non-2D textures and textures missing from
                // textureMap are passed over in favour of the next name.
                if (!material.HasProperty(property) || !TryGetImage(material.GetTexture(property) as Texture2D, textureMap, out texture))
                    continue;
                // Tiling and offset come from the same material property where the texture was
                // found.
                var scale = material.GetTextureScale(property);
                var offset = material.GetTextureOffset(property);
                texture.tilling = new Point2(scale.x, scale.y);
                texture.offset = new Point2(offset.x, offset.y);
                return true;
            }
            return false;
        }

        private static bool TryGetImage(Texture2D texture, Dictionary<Texture2D, uint> textureMap, out MaterialTexture materialTexture)
        {
            // The default tiling of (1, 1) means an image found here repeats once unless the
            // caller overrides it.
            materialTexture = new MaterialTexture { tilling = new Point2(1, 1) };
            if (texture == null || textureMap == null || !textureMap.TryGetValue(texture, out var image))
                return false;
            materialTexture.image = image;
            return true;
        }

        private static ColorOrTexture Baked(BakedMaterial.ColorOrTexture channel, Dictionary<Texture2D, uint> textureMap, Color fallback)
        {
            // A uniform channel passes its colour straight through; a texture channel needs its
            // texture in textureMap, otherwise the fallback colour is sent.
            if (channel.type == BakedMaterial.ColorOrTexture.Type.Color)
                return ColorChannel(channel.color);
            return TryGetImage(channel.texture, textureMap, out var texture) ? TextureChannel(texture) : ColorChannel(fallback);
        }

        private static CoeffOrTexture Baked(BakedMaterial.CoeffOrTexture channel, Dictionary<Texture2D, uint> textureMap, float fallback)
        {
            // This follows the same rule for coefficients: a uniform value passes through, and an
            // unmapped texture gives the fallback value.
            if (channel.type == BakedMaterial.CoeffOrTexture.Type.Coeff)
                return CoeffChannel(channel.coeff);
            return TryGetImage(channel.texture, textureMap, out var texture) ? CoeffTexture(texture) : CoeffChannel(fallback);
        }

        private static ColorOrTexture ColorChannel(Color color)
        {
            return new ColorOrTexture { _type = ColorOrTexture.Type.ColorType, color = ToEvnotec(color) };
        }

        private static ColorOrTexture TextureChannel(MaterialTexture texture)
        {
            return new ColorOrTexture { _type = ColorOrTexture.Type.TextureType, texture = texture };
        }

        private static CoeffOrTexture CoeffChannel(float coeff)
        {
            return new CoeffOrTexture { _type = CoeffOrTexture.Type.CoeffType, coeff = coeff };
        }

        private static CoeffOrTexture CoeffTexture(MaterialTexture texture)
        {
            return new CoeffOrTexture { _type = CoeffOrTexture.Type.TextureType, texture = texture };
        }

        #endregion

        #region Helpers

        /// <summary>
        /// This takes no scale factor, so outgoing positions and normals are sent in Unity units.
        /// </summary>
        private static Point3 ToPoint3(Vector3 v)
        {
            return new Point3(v.x, v.y, v.z);
        }

        private static Vector3 ToVector3(Point3 p, float scaleFactor)
        {
            return new Vector3((float)(p.x * scaleFactor), (float)(p.y * scaleFactor), (float)(p.z * scaleFactor));
        }

        private static int Length<T>(TypedList<T> list)
        {
            // Null lists count as empty, so optional definition fields need no separate null
            // checks.
            return list != null ? list.length : 0;
        }

        private static int[] Slice(IntList list, int start, int count)
        {
            // The count is clamped to what remains after start: with 12 items, a start of 9 and a
            // count of 6, the slice has 3. A start at or past the end gives an empty array.
            var result = new int[Math.Max(0, Math.Min(count, Length(list) - start))];
            if (result.Length > 0)
                Array.Copy(list.list, start, result, 0, result.Length);
            return result;
        }

        #endregion
    }
}
