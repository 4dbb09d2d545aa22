using UnityEngine;

public class ProceduralGrass : MonoBehaviour
{
    public Material grassMaterial;
    public Mesh grassMesh;
    public int grassCount = 5000;
    public float terrainSize = 20f;
    
    private Matrix4x4[] matrices;

    void Start()
    {
        matrices = new Matrix4x4[grassCount];

        for (int i = 0; i < grassCount; i++)
        {
            Vector3 position = new Vector3(Random.Range(-terrainSize / 2, terrainSize / 2), 0, Random.Range(-terrainSize / 2, terrainSize / 2));
            // Integer overload of Random.Range: whole degrees 0..359, upper bound exclusive.
            Quaternion rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
            Vector3 scale = Vector3.one;

            matrices[i] = Matrix4x4.TRS(position, rotation, scale);
        }
    }

    void Update()
    {
        // Instanced draws last one frame, so they are issued again every Update; one draw takes at most
        // 1023 instances, so they go in batches of that size.
        for (int i = 0; i < matrices.Length; i += 1023)
        {
            Graphics.DrawMeshInstanced(grassMesh, 0, grassMaterial, matrices[i..System.Math.Min(i + 1023, matrices.Length)]);
        }
    }
}
