namespace UnityEngine.Evnotec.UnitySDK
{
    /// <summary>
    /// How materials travel with SceneConverter.ToEvnotec, and how ToUnity gives them back.
    /// </summary>
    public enum MaterialSyncType
    {
        /// Each material is sent as a plain colour made from its instance id; ToUnity builds new
        /// materials from the processed ones.
        SyncNone,
        /// Materials are baked and sent with their textures; ToUnity gives back the original
        /// Unity materials (new ones only for materials made by the processing).
        SyncMeshMaterial,
        /// As SyncMeshMaterial: ToUnity reuses the original Unity materials.
        SyncMeshOnly
    }

    /// <summary>
    /// What ToUnity does with a Unity mesh already mapped to the processed mesh.
    /// </summary>
    public enum MeshSyncType
    {
        /// The mapped mesh is rewritten in place.
        SyncFullAndModify,
        /// A new mesh is made and the mapped one is left untouched.
        SyncFullAndDuplicate
    }

    /// <summary>
    /// How ToUnity builds the hierarchy.
    /// </summary>
    public enum HierarchyLoadType
    {
        /// Every occurrence gets a fresh GameObject.
        Create,
        /// Transforms already mapped to an occurrence are reused; new ones are recorded, and
        /// mapped children whose occurrence is gone are destroyed.
        Update
    }
}
