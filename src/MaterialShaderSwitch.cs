/*
 * Applies one of two toon outline shaders to the materials of every Renderer in the scene. Start
 * looks up both shaders by name. Update then reassigns the shader picked by shader_type on every
 * frame, rescanning the scene each time so newly spawned renderers are included. The two public
 * setters change the type and apply the matching shader at once.
 */
using UnityEngine;

public class MaterialShaderSwitch : MonoBehaviour
{
    public enum ShaderType
    {
        toon_basic,
        toon_lighted
    }

    public ShaderType shader_type;
    Object[] renderers;
    public Shader lighted_shader;
    public Shader basic_shader;
    Shader current_shader;

    // Use this for initialization
    void Start()
    {
        // These lookups replace any shaders assigned in the Inspector.
        lighted_shader = Shader.Find("Toon/Lighted Outline");
        basic_shader = Shader.Find("Toon/Basic Outline");
        renderers = FindObjectsOfType(typeof(Renderer)) as Object[];
    }

    // Update is called once per frame
    void Update()
    {
        switch(shader_type)
        {
            case ShaderType.toon_basic:
                current_shader = basic_shader;
                break;
            case ShaderType.toon_lighted:
                current_shader = lighted_shader;
                break;
        }
        renderers = FindObjectsOfType(typeof(Renderer)) as Object[];
        foreach(Renderer r in renderers)
        {
            // Reading Renderer.materials gives this renderer its own material instances, so shared
            // material assets are not edited.
            Material[] materials = r.materials;
            foreach (Material m in materials)
            {
                m.shader = current_shader;
            }
        }
    }
    public void setShaderBasic()
    {
        shader_type = ShaderType.toon_basic;
        renderers = FindObjectsOfType(typeof(Renderer)) as Object[];
        foreach (Renderer r in renderers)
        {
            Material[] materials = r.materials;
            foreach (Material m in materials)
            {
                m.shader = basic_shader;
            }
        }
    }
    public void setShaderLighted()
    {
        shader_type = ShaderType.toon_lighted;
        renderers = FindObjectsOfType(typeof(Renderer)) as Object[];
        foreach (Renderer r in renderers)
        {
            Material[] materials = r.materials;
            foreach (Material m in materials)
            {
                m.shader = lighted_shader;
            }
        }
    }
}
