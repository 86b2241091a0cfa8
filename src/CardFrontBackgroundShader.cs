/*
 * Each frame, passes the panel's shader a "time" value that rises three units per second.
 */
using Godot;

public partial class CardFrontBackgroundShader : Panel
{
    public override void _Process(double delta)
    {
        if(Material is ShaderMaterial shaderMaterial)
        {
            // Based on engine uptime rather than delta, so 2000 ms gives 6.0.
            float time = (float)(Time.GetTicksMsec() / 1000.0) * 3;

            shaderMaterial.SetShaderParameter("time", time);
        }
    }
}
