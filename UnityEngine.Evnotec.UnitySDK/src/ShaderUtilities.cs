using UnityEngine.Rendering;

namespace UnityEngine.Evnotec.UnitySDK
{
	internal class ShaderUtilities
	{
		/// <summary>
		/// Prefers the active render pipeline's default shader. Otherwise it uses the built-in
		/// Standard shader, the specular setup when metallicWorkflow is false.
		/// </summary>
		internal static Shader GetDefaultShader(bool metallicWorkflow)
		{
			Shader shader = null;
			
			if (GraphicsSettings.renderPipelineAsset)
			{
				// Return RenderPipeline-specific shader.
				shader = GraphicsSettings.renderPipelineAsset.defaultShader;
			}
			
			// No runtime pipeline was detected and no override was set.
			if (shader == null)
				shader = Shader.Find(metallicWorkflow ? "Standard" : "Standard (Specular setup)");
			
			return shader;
		}
	}
}
