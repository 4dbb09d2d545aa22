/*
 * Tests for three SDK pieces that need no scene. The first is CustomMaterialSetup: adding,
 * cloning, renaming and removing shader bindings, and keeping them through Object.Instantiate. The
 * second is ProgressReporter delivering progress states to listeners. The third is the default
 * shader chosen by Conversions.ToUnityMaterial and by SceneConverter's line and point materials,
 * first without and then with a render pipeline asset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Evnotec.API;
using UnityEngine.Evnotec.Material;
using UnityEngine.Evnotec.UnitySDK;
using UnityEngine.Rendering;
using Xunit;

public class SdkSetupTests : SdkHost
{
    [Fact]
    public void K6_ShaderBindingsAreAddedSetRemovedClonedAndSurviveSerialization()
    {
        var setup = ScriptableObject.CreateInstance<CustomMaterialSetup>();
        var toon = setup.AddCustomShaderBinding("Toon", "Standard");
        toon.PropertyBinding["_ToonColor"] = "_Color";
        // A second Add under an existing name returns the existing binding and leaves its target
        // shader unchanged.
        Assert.Same(toon, setup.AddCustomShaderBinding("Toon", "Other"));
        Assert.Equal("Standard", toon.TargetShaderName);

        // The clone gets the new name and target but its own PropertyBinding, so the change to it
        // does not reach the Toon binding.
        var lit = setup.CloneBinding("Toon", "ToonLit", "Standard (Specular setup)");
        Assert.Equal(("ToonLit", "Standard (Specular setup)"), (lit.ShaderName, lit.TargetShaderName));
        lit.PropertyBinding["_Rim"] = "_EmissionColor";
        Assert.Equal(new[] { "_ToonColor" }, toon.PropertyBinding.Keys);
        // Cloning fails with null when the source name is missing, and also when the new name
        // ToonLit is already taken.
        Assert.Null(setup.CloneBinding("Missing", "Other", "Standard"));
        Assert.Null(setup.CloneBinding("Toon", "ToonLit", "Standard"));

        // After this call the bindings are keyed by Cel and not Toon, as the key check below
        // shows.
        setup.SetShaderBinding("Cel", toon); // moves the binding to the new name
        Assert.Equal("Cel", toon.ShaderName);
        setup.RemoveCustomShaderBinding("ToonLit");
        setup.AddCustomShaderBinding("Plain", "Standard");
        // The keys are sorted before comparing, so the check does not depend on key order.
        Assert.Equal(new[] { "Cel", "Plain" }, setup.ShaderConversionBindings.Keys.OrderBy(k => k));

        // Instantiate serializes the asset and deserializes the copy, as saving and loading do.
        var loaded = Object.Instantiate(setup);
        Assert.Equal(new[] { "Cel", "Plain" }, loaded.ShaderConversionBindings.Keys.OrderBy(k => k));
        var cel = loaded.ShaderConversionBindings["Cel"];
        // The copy holds new binding instances whose names, target and property map equal the
        // source's.
        Assert.NotSame(toon, cel);
        Assert.Equal(("Cel", "Standard"), (cel.ShaderName, cel.TargetShaderName));
        Assert.Equal(toon.PropertyBinding, cel.PropertyBinding);
        Assert.Empty(loaded.ShaderConversionBindings["Plain"].PropertyBinding);
    }

    [Fact]
    public void K7_ReportsReachListenersWithAndWithoutDescription()
    {
        var reporter = new ProgressReporter();
        var seen = new List<ProgressReporter.ProgressState>();
        // The listener records every ProgressState in the order it is reported.
        reporter.progressEvent.AddListener(seen.Add);

        reporter.Report(0.25f, "Loading");
        // Reporting without a description keeps the last one, so the second state still reads
        // Loading.
        reporter.Report(0.5f);

        Assert.Equal(new[] { (0.25f, "Loading"), (0.5f, "Loading") }, seen.Select(s => (s.Percentage, s.Description)));
        Assert.Equal(0.5f, reporter.progressState.Percentage);
    }

    [Fact]
    public void K8_DefaultShaderIsThePipelinesElseStandardOrSpecularSetup()
    {
        // The SDK asks for its default shader when it makes materials: line/point defaults, and
        // materials rebuilt from the engine (metallic or specular workflow).
        var api = new EvnotecAPI();
        // Creates one engine material named Grey, and [0] is its id.
        uint id = api.Material.CreateMaterialsFromDefinitions(new MaterialDefinitionList(new[] { new MaterialDefinition { name = "Grey" } }))[0];
        // Local functions rebuild the material on each call, so they pick up the pipeline change
        // made further down.
        string Metallic() => Conversions.ToUnityMaterial(id, api, null).shader.name;
        // The fifth argument true asks for the specular workflow.
        string Specular() => Conversions.ToUnityMaterial(id, api, null, null, true).shader.name;

        Assert.Equal("Standard", Metallic());
        Assert.Equal("Standard (Specular setup)", Specular());
        Assert.Equal("Standard", new SceneConverter { api = api }.LineMaterialDefault.shader.name);

        // Once a pipeline asset is set, its defaultShader replaces both Standard variants.
        GraphicsSettings.renderPipelineAsset = ScriptableObject.CreateInstance<TestPipeline>();
        Assert.Equal(TestPipeline.Shader, Metallic());
        Assert.Equal(TestPipeline.Shader, Specular());
        // A new converter is made after the pipeline is set, and its point default uses the
        // pipeline shader as well.
        Assert.Equal(TestPipeline.Shader, new SceneConverter { api = api }.PointMaterialDefault.shader.name);
    }

    class TestPipeline : RenderPipelineAsset
    {
        public const string Shader = "Shader Graphs/ImpostorGraph";
        /// <summary>
        /// defaultShader looks up the shader by the constant name.
        /// </summary>
        public override UnityEngine.Shader defaultShader => UnityEngine.Shader.Find(Shader);
    }
}
