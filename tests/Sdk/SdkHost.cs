/*
 * Base class for the SDK tests. Its constructor and Dispose reset the engine host, and the
 * constructor also installs a compute shader for baking. Its static helpers build a parented
 * primitive, build a named Standard material, and compare two vectors within a tolerance.
 */
using System;
using UnityEngine;
using UnityEngine.Evnotec.UnitySDK;

/// <summary>
/// A clean engine stand-in for each SDK test, with the compute shader the baker needs.
/// </summary>
public abstract class SdkHost : IDisposable
{
    protected SdkHost()
    {
        EngineHost.Reset();
        Conversions.SetBakeComputeShader(new ComputeShader());
    }

    public void Dispose()
    {
        // xUnit disposes each test class instance after its test, so this reset keeps one test's
        // engine state out of the next.
        EngineHost.Reset();
    }

    protected static GameObject Part(PrimitiveType type, string name, Transform parent, Vector3 localPosition, Material material = null)
    {
        var go = GameObject.CreatePrimitive(type);
        go.name = name;
        // Passing false keeps the local transform values, so the localPosition set next is
        // relative to the parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        if (material != null) go.GetComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }

    protected static Material Paint(string name, Color color, Texture2D texture = null) =>
        new Material(Shader.Find("Standard")) { name = name, color = color, mainTexture = texture };

    /// <summary>
    /// Compares the straight-line distance between the vectors. For example, (0,0,0) and
    /// (0,0,0.00005) pass the default 1e-4 tolerance.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f) =>
        Xunit.Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
}
